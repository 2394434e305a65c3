/*
 * Packs bits into bytes, least-significant bit first. A full byte is stored only when the next
 * Push arrives, so EndPush is needed to keep a partial last byte.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class StreamList
    {
        public List<byte> ByteList { get; private set; }
        int count;
        byte tempByte;

        public StreamList()
        {
            this.ByteList = new List<byte>();
            count = 0;
            tempByte = 0;
        }
        public void Push(int input)
        {
            if (count == 8)
            {
                ByteList.Add(tempByte);
                tempByte = 0;
                count = 0;
            }
            // For example, pushing 1, 0, 1 and then calling EndPush stores the byte 5.
            tempByte += (byte)((1 << count) * input);
            count++;

        }
        public void EndPush()
        {
            if (count > 0)
            {
                ByteList.Add(tempByte);
                count = 0;
                tempByte = 0;
            }
        }
    }
}
