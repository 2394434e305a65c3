/*
 * Computes an Adler-32 checksum over part of a byte array, continuing from an earlier checksum so
 * data can be fed in pieces. The value packs two sums: the low 16 bits hold the running byte sum
 * s1 and the high 16 bits hold s2, the sum of every s1 so far.
 */
namespace DalreNia.CalteTo.Core
{
    //Adler32 computes an Adler-32 checksum
    internal sealed class Adler32
    {
        private const int BASE = 65521; // largest prime smaller than 65536
        /// <summary>
        /// Block size: s1 and s2 are reduced modulo BASE once after each block of at most this many
        /// bytes.
        /// </summary>
        private const int NMAX = 5552;

        internal long adler32(long adler,byte[] buf,int index,int len)
        {
            // A null buffer returns 1, the Adler-32 starting value.
            if (buf == null) return 1L;

            long s1 = adler & 0xffff;
            long s2 = (adler >> 16) & 0xffff;

            while (len > 0)
            {
                int k = len < NMAX ? len : NMAX;
                len -= k;
                // Reads sixteen bytes per pass; the loop below handles the 0 to 15 bytes left in
                // the block.
                while (k >= 16)
                {
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    k -= 16;
                }
                if (k != 0)
                {
                    do
                    {
                        s1 += (buf[index++] & 0xff); s2 += s1;
                    }
                    while (--k!=0);
                }

                s1 %= BASE;
                s2 %= BASE;
            }
            // Example: starting from 1 with the single byte 0x61, s1 = 0x62 and s2 = 0x62, so the
            // result is 0x00620062.
            return (long)((ulong)(s2) << 16 | (ulong)s1);
        }
    }
}
