/*
 * Wraps System.IO file operations in C-style helpers that take and return a FileStream. VSIFOpen
 * opens or creates the stream. The read, write, seek, tell, line and end-of-file helpers all work
 * on that stream's shared Position, and VSIFClose flushes and releases it. Most failures come back
 * as return codes (-1 from seek, null from open or gets), though a read-only open of a missing
 * file throws. Several calls also log through CPLErrorClass.CPLDebug.
 */
using System;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    internal static class CPLVSISimple
    {
        /// <summary>
        /// Any exception from File.GetAttributes, such as one for a missing path, is swallowed and
        /// FileAttributes.Device is returned, so Device stands for failure here.
        /// </summary>
        public static FileAttributes VSIStat(string pszFilename)
        {
            try
            {
                FileAttributes fileAtts = File.GetAttributes(pszFilename);
                return fileAtts;
            }
            catch
            {
                return FileAttributes.Device;
            }
        }

        #region VSILFILE
        public static long VSIFTell(FileStream fp)
        {
            CPLErrorClass.CPLDebug("VSI", MitabExceptionDescription.VSIFTell, fp, fp.Position);
            return fp.Position;
        }

        /// <summary>
        /// The incoming pszBuffer value is overwritten by the decoded line, and null comes back
        /// only when Position has reached Length. The method reads up to nBufferSize bytes and
        /// finds the first CR or LF. It then moves Position to just past that byte, decodes the
        /// bytes with the given encoding and keeps only the first line. Example: from position 100,
        /// an LF at index 5 leaves Position at 106 and returns bytes 0 to 4. A line longer than
        /// nBufferSize comes back cut at the buffer end.
        /// </summary>
        public static string VSIFGets(string pszBuffer, int nBufferSize, FileStream fp, System.Text.Encoding encoding)
        {
            if (!(fp.Length > fp.Position))
                return null;

            long currentPosition = fp.Position;
            byte[] buffer = new byte[nBufferSize];
            int nRead = fp.Read(buffer, 0, nBufferSize);
            int i = 0;
            for (; i < nRead; i++)
            {
                if (buffer[i] == '\r')
                {
                    // Skips two bytes, assuming CRLF. Example: a CR at index 10 from position 100
                    // resumes at 112. With no CR or LF, the position stays after the whole buffer read.
                    fp.Position = currentPosition + i + 2;
                    break;
                }
                if (buffer[i] == '\n')
                {
                    fp.Position = currentPosition + i + 1;
                    break;
                }
            }

            using (MemoryStream ms = new MemoryStream(buffer, 0, nRead))
            {
                StreamReader sr = new StreamReader(ms, encoding);
                pszBuffer = sr.ReadLine();
            }
            return pszBuffer;
        }

        /// <summary>
        /// nWhence is cast straight to SeekOrigin, so 0, 1 and 2 mean Begin, Current and End. The
        /// result is 0 on success and -1 when Seek throws, for example on a negative resulting
        /// position or a closed stream.
        /// </summary>
        public static long VSIFSeek(FileStream fp, long nOffset, int nWhence)
        {
            try
            {
                fp.Seek(nOffset, (SeekOrigin)nWhence);
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// VSIFOpen
        /// </summary>
        /// <param name="pszFilename">File Name</param>
        /// <param name="pszAccess">FileAccess Type</param>
        /// <param name="fileShare">FileShare Type</param>
        /// <returns>FileStream Stream</returns>
        public static FileStream VSIFOpen(string pszFilename, FileAccess pszAccess, FileShare fileShare)
        {
            FileStream vsilfILE = null;

            // A null or empty name skips all file access and returns null.
            if (!String.IsNullOrEmpty(pszFilename))
            {
                if (!File.Exists(pszFilename))
                {
                    // A missing file is created (OpenOrCreate) only for Write or ReadWrite access;
                    // a read-only open of a missing file throws FileNotFoundException with the
                    // formatted TabRelativeFileNotFound message.
                    if (FileAccess.Write == pszAccess ||
                        FileAccess.ReadWrite == pszAccess)
                    {
                        vsilfILE = File.Open(pszFilename, FileMode.OpenOrCreate, pszAccess, fileShare);
                    }
                    else
                    {
                        throw new FileNotFoundException(String.Format(MitabExceptionDescription.TabRelativeFileNotFound, pszFilename));
                    }
                }
                else
                {
                    vsilfILE = File.Open(pszFilename, FileMode.Open, pszAccess, fileShare);
                }
                CPLErrorClass.CPLDebug("VSI", pszFilename, pszAccess.ToString(), vsilfILE.ToString());
            }

            return vsilfILE;
        }

        /// <summary>
        /// Buffered writes are flushed before the stream is closed; fp cannot be used afterwards.
        /// </summary>
        public static void VSIFClose(FileStream fp)
        {
            fp.Flush();
            fp.Close();
            fp.Dispose();
        }

        public static void VSIRewind(FileStream fp)
        {
            CPLErrorClass.CPLDebug("VSI", MitabExceptionDescription.VSIRewind, fp.ToString());
            fp.Position = 0;
        }

        /// <summary>
        /// Both branches read nSize*nCount bytes into pBuffer from offset 0, so pBuffer must hold
        /// at least that many. The value returned is the byte count Read delivered, which can be
        /// smaller near the end of the file. Example: nSize 4 and nCount 3 request 12 bytes.
        /// </summary>
        public static int VSIFRead(byte[] pBuffer, int nSize, int nCount, FileStream fp)
        {
            int nItemsRead = 0;
            if (nSize * nCount < fp.Length - fp.Position)
            {
                nItemsRead = fp.Read(pBuffer, 0, nSize * nCount);
            }
            else
            {
                nItemsRead = fp.Read(pBuffer, 0, nSize * nCount);

                if (-1 == nItemsRead)
                    nItemsRead = 0;
            }

            CPLErrorClass.CPLDebug("VSI", MitabExceptionDescription.VSIFRead, fp.ToString(), nSize * nCount, nItemsRead * nSize);

            return nItemsRead;
        }

        /// <summary>
        /// Writes nSize*nCount bytes from the start of pBuffer and returns that byte count; a
        /// failing Write throws instead of returning a short count.
        /// </summary>
        public static int VSIFWrite(byte[] pBuffer, int nSize, int nCount, FileStream fp)
        {
            fp.Write(pBuffer, 0, nSize * nCount);
            return nSize * nCount;
        }

        /// <summary>
        /// True once Position reaches or passes Length, so an empty file is at end of file right
        /// after opening.
        /// </summary>
        public static bool VSIFEof(FileStream fp)
        {
            return fp.Length <= fp.Position;
        }
        #endregion VSILFILE
    }
}
