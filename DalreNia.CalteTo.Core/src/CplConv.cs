using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Conversion helpers of the CPL port (cpl_conv): line reading and C-style number scanning.
    /// </summary>
    internal static class CplConv
    {
        /// <summary>
        /// Reads the next line from the current position, without its "\n" or "\r\n" ending, and
        /// leaves the stream just after the line. Returns null at end of file.
        /// </summary>
        public static string CPLReadLine(FileStream fp, Encoding encoding)
        {
            List<byte> abyLine = new List<byte>();
            int nByte = fp.ReadByte();

            if (nByte == -1)
            {
                return null;
            }

            while (nByte != -1 && nByte != '\n')
            {
                abyLine.Add((byte)nByte);
                nByte = fp.ReadByte();
            }

            if (abyLine.Count > 0 && abyLine[abyLine.Count - 1] == '\r')
            {
                abyLine.RemoveAt(abyLine.Count - 1);
            }

            return encoding.GetString(abyLine.ToArray());
        }

        /// <summary>
        /// Reads an integer like atol from at most nMaxLength characters of the string: leading
        /// blanks and a sign are allowed and reading stops at the first non-digit, e.g. ("0530",
        /// 2) gives 5 and "12ab" gives 12. No digits gives 0.
        /// </summary>
        public static long CPLScanLong(string pszString, int nMaxLength)
        {
            string pszValue = pszString.Length > nMaxLength ? pszString.Substring(0, nMaxLength) : pszString;
            int i = 0;
            bool bNegative = false;
            long nValue = 0;

            while (i < pszValue.Length && char.IsWhiteSpace(pszValue[i]))
                i++;

            if (i < pszValue.Length && (pszValue[i] == '-' || pszValue[i] == '+'))
            {
                bNegative = pszValue[i] == '-';
                i++;
            }

            for (; i < pszValue.Length && pszValue[i] >= '0' && pszValue[i] <= '9'; i++)
            {
                nValue = nValue * 10 + (pszValue[i] - '0');
            }

            return bNegative ? -nValue : nValue;
        }

        /// <summary>
        /// Reads a number like atof, always with '.' as the decimal point: the longest leading
        /// part that forms a number is used, e.g. "2.5px" gives 2.5 and "1e3" gives 1000. No
        /// number gives 0.
        /// </summary>
        public static double CPLAtof(string pszString)
        {
            int nStart = 0;
            while (nStart < pszString.Length && char.IsWhiteSpace(pszString[nStart]))
                nStart++;

            int i = nStart;
            if (i < pszString.Length && (pszString[i] == '-' || pszString[i] == '+'))
                i++;

            int nDigits = 0;
            for (; i < pszString.Length && (pszString[i] >= '0' && pszString[i] <= '9'); i++)
                nDigits++;
            if (i < pszString.Length && pszString[i] == '.')
            {
                for (i++; i < pszString.Length && (pszString[i] >= '0' && pszString[i] <= '9'); i++)
                    nDigits++;
            }

            if (nDigits == 0)
            {
                return 0.0;
            }

            // An exponent counts only when digits follow it, so "2e" reads as 2.
            if (i < pszString.Length && (pszString[i] == 'e' || pszString[i] == 'E'))
            {
                int j = i + 1;
                if (j < pszString.Length && (pszString[j] == '-' || pszString[j] == '+'))
                    j++;
                if (j < pszString.Length && (pszString[j] >= '0' && pszString[j] <= '9'))
                {
                    for (i = j; i < pszString.Length && (pszString[i] >= '0' && pszString[i] <= '9'); i++) ;
                }
            }

            return double.Parse(pszString.Substring(nStart, i - nStart), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
