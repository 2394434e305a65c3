/*
 * Provides static helpers for OGR data: growing arrays, writing a point as WKT coordinate text,
 * trimming padded decimal digits, parsing date and time text into an OGRField's Date parts, and
 * printing doubles. OGRMakeWktCoordinate uses OGRTrimExtraZeros, which works on char buffers that
 * end at a '\0' as in C. OGRParseDate also appends a '\0' so that its scans stop the same way. The
 * methods keep no shared state and return results through return values, ref strings, or fields
 * written into the passed OGRField.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Some usefull OGR Util functions
    /// </summary>
    internal class OGRUtils
    {
        /// <summary>
        /// Reallocate one array's memory
        /// </summary>
        public static T[] OGRRealloc<T>(T[] srcArray, int destLength)
        {
            // A null source is replaced by an empty array of the target length, so the copy below
            // just yields a fresh array of destLength default values.
            if (null == srcArray)
            {
                srcArray = new T[destLength];
            }
            // Shrinking is refused: the assertion helper is called with the current file and line,
            // and null is returned, so callers must check for null. An equal length gives a plain
            // copy.
            if (destLength < srcArray.Length)
            {
                String temString = "The array to be alloced is smaller than srcArray";
                if (temString != null) CPLErrorClass._CPLAssert("temString == null", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                return null;
            }
            // Growing keeps the old items at the front; e.g. an array of 3 grown to 5 keeps items
            // 0 to 2 and leaves items 3 and 4 at default(T).
            T[] temArray = new T[destLength];
            for (int i = 0; i < srcArray.Length; i++)
            {
                temArray[i] = srcArray[i];
            }
            return temArray;

        }

        /// <summary>
        /// Translate the POINT struct data value to Wkt Coordinate string
        /// </summary>
        public static void OGRMakeWktCoordinate(ref String pszTarget, double x, double y, double z, int nDimension)
        {
            String gstring = null;
            String gstring2 = null;
            String gstring3 = String.Empty;
            // All three values must be whole for the integer form, so a fractional z sends x and y
            // down the decimal path even when nDimension is 2.
            if (x == (int)(x) && y == (int)(y) && z == (int)(z))
            {
                gstring = String.Format("{0:d}", (int)(x));
                gstring2 = String.Format("{0:d}", (int)(y));
            }

            else
            {
                // Decimals are written with 15 places in invariant culture and then trimmed; e.g.
                // x = 1.5 gives "1.500000000000000" and then "1.5", while a whole y on this path
                // gives "2.0", so the pair reads "1.5 2.0".
                char[] szX = x.ToString("F15", System.Globalization.CultureInfo.InvariantCulture).ToCharArray();
                OGRTrimExtraZeros(szX);
                // OGRTrimExtraZeros marks the cut places with '\0', so those characters must be
                // stripped here before the text is used.
                gstring = new String(szX).TrimEnd('\0');
                char[] szY = y.ToString("F15", System.Globalization.CultureInfo.InvariantCulture).ToCharArray();
                OGRTrimExtraZeros(szY);
                gstring2 = new String(szY).TrimEnd('\0');
            }

            if (nDimension == 3)
            {
                if (z == (int)(z))
                {
                    gstring3 = String.Format("{0:d}", (int)(z));
                }
                else
                {
                    char[] szZ = z.ToString("F15", System.Globalization.CultureInfo.InvariantCulture).ToCharArray();
                    OGRTrimExtraZeros(szZ);
                    gstring3 = new String(szZ).TrimEnd('\0');
                }
            }

            // If the combined text is longer than 75 characters, every coordinate is written as
            // "0" instead.
            if ((gstring.Length + gstring2.Length + gstring3.Length) > 75)
            {
                gstring = string.Copy("0");
                gstring2 = string.Copy("0");
                if (nDimension == 3)
                {
                    gstring3 = string.Copy("0");
                }
            }

            // The coordinates are joined by single spaces, and z is added only when nDimension is
            // 3.
            pszTarget = string.Copy(gstring);
            pszTarget += " " + gstring2;
            if (nDimension == 3)
                pszTarget += " " + gstring3;
        }

        /// <summary>
        /// trim the extra char "0"
        /// </summary>
        public static void OGRTrimExtraZeros(char[] pszTarget)
        {
            // The logical end of the text is the first '\0' or the array length, whichever comes
            // first.
            int i = 0;
            while (i < pszTarget.Length && pszTarget[i] != 0)
            {
                i++;
            }
            // A trailing '1' after five zeros, in text longer than 10 characters, is dropped as
            // rounding noise, so "0.100000000000001" reaches the zero trim below as
            // "0.10000000000000" and ends as "0.1".
            if ((i > 10) && (pszTarget[i - 1] == '1')
                && (pszTarget[i - 2] == '0' && pszTarget[i - 3] == '0' && pszTarget[i - 4] == '0' && pszTarget[i - 5] == '0' && pszTarget[i - 6] == '0'))
            {
                pszTarget[--i] = '\0';
            }

            // Zeros are cut from the end until the last zero sits right after the '.', so "2.000"
            // becomes "2.0". The bound i > 2 stops the walk near the front.
            while ((i > 2) && (pszTarget[i - 1] == '0' && pszTarget[i - 2] != '.'))
            {
                pszTarget[--i] = '\0';
            }
        }

        /// <summary>
        ///  Parse date information 
        /// </summary>
        public static Boolean OGRParseDate(String pszInput, OGRField psField, int nOptions)
        {
            Boolean returnValue = false;
            int stringposition = 0;

            // All date parts start at zero, so parts absent from the text stay 0, and a TZFlag of
            // 0 means no zone was read.
            psField.Date.Year = 0;
            psField.Date.Month = 0;
            psField.Date.Day = 0;
            psField.Date.Hour = 0;
            psField.Date.Minute = 0;
            psField.Date.Second = 0;
            psField.Date.TZFlag = 0;

            // A closing '\0' ends the text as in C, so the scans below stop there, and each
            // number is read like atoi, up to its first non-digit.
            pszInput += '\0';
            while (pszInput[stringposition] == ' ') stringposition++;
            pszInput = pszInput.Substring(stringposition);
            stringposition = 0;

            /* -------------------------------------------------------------------- */
            /*      Extract YYYY/MM/DD with flexible date format interpretation.    */
            /* -------------------------------------------------------------------- */
            if ((pszInput.IndexOf("-") != -1) || (pszInput.IndexOf("/") != -1))
            {
                // The date branch runs when a '-' or '/' appears anywhere in the text. Two-digit
                // years are widened: 30 to 99 become 1930 to 1999, and 0 to 29 become 2000 to
                // 2029, so "05/3/9" gives the year 2005.
                psField.Date.Year = (short)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Year < 100 && psField.Date.Year >= 30)
                    psField.Date.Year += 1900;
                else if (psField.Date.Year < 30 && psField.Date.Year >= 0)
                    psField.Date.Year += 2000;

                while ((pszInput[stringposition] >= '0') && (!(pszInput[stringposition] > '9'))) stringposition++;
                // Each number must be followed by '-' or '/'. The text is then cut past the
                // separator so that the next scan starts at index 0.
                if ((pszInput[stringposition] != '-') && (pszInput[stringposition] != '/'))
                    return false;
                stringposition++;
                pszInput = pszInput.Substring(stringposition);
                stringposition = 0;

                // Month and day are checked only against the upper bounds 12 and 31; the day is
                // not checked against the month.
                psField.Date.Month = (byte)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Month > 12) return false;

                while ((pszInput[stringposition] >= '0') && (!(pszInput[stringposition] > '9'))) stringposition++;
                if ((pszInput[stringposition] != '-') && (pszInput[stringposition] != '/'))
                    return false;
                stringposition++;
                pszInput = pszInput.Substring(stringposition);
                stringposition = 0;

                psField.Date.Day = (byte)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Day > 31) return false;

                while ((pszInput[stringposition] >= '0') && (!(pszInput[stringposition] > '9'))) stringposition++;
                // A date alone is enough for success; the time part below is optional.
                returnValue = true;
            }

            /* -------------------------------------------------------------------- */
            /*      Extract HH:MM:SS                                                */
            /* -------------------------------------------------------------------- */
            while (pszInput[stringposition] == ' ') stringposition++;
            pszInput = pszInput.Substring(stringposition);
            stringposition = 0;

            // The time needs hours, minutes and seconds; "12:30" with no seconds fails at the
            // second ':' check because the scan reaches the closing '\0'.
            if (pszInput.IndexOf(":") != -1)
            {
                psField.Date.Hour = (byte)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Hour > 23) return false;

                while ((pszInput[stringposition] >= '0') && (!(pszInput[stringposition] > '9'))) stringposition++;
                if (pszInput[stringposition] != ':') return false;
                stringposition++;
                pszInput = pszInput.Substring(stringposition);
                stringposition = 0;

                psField.Date.Minute = (byte)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Minute > 59) return false;

                while ((pszInput[stringposition] >= '0') && (!(pszInput[stringposition] > '9'))) stringposition++;
                if (pszInput[stringposition] != ':') return false;
                stringposition++;
                pszInput = pszInput.Substring(stringposition);
                stringposition = 0;

                psField.Date.Second = (byte)CplConv.CPLScanLong(pszInput, pszInput.Length);
                if (psField.Date.Second > 59) return false;

                while ((pszInput[stringposition] >= '0' && pszInput[stringposition] <= '9') || pszInput[stringposition] == '.') stringposition++;
                returnValue = true;
            }

            /* -------------------------------------------------------------------- */
            /*      Check that we got the pieces at the minimums required.          */
            /* -------------------------------------------------------------------- */
            if (!returnValue) return false;

            /* -------------------------------------------------------------------- */
            /*      Extract timezone information                                    */
            /* -------------------------------------------------------------------- */
            while (pszInput[stringposition] == ' ') stringposition++;
            // TZFlag stores the offset as 100 plus the number of quarter hours, so +05:30 gives
            // 100 + 5*4 + 30/15 = 122, and -05:30 is mirrored around 100 to 78.
            if (pszInput[stringposition] == '-' || pszInput[stringposition] == '+')
            {
                pszInput = pszInput.Substring(stringposition);
                stringposition = 0;

                // A sign with up to two hour digits, such as "+05", sets the flag from CPLScanLong
                // over the first three characters times 4. No mirroring step follows for '-' in
                // this case.
                if (OGRPublicFun.strlen(pszInput) <= 3)
                    psField.Date.TZFlag = (byte)(100 + CplConv.CPLScanLong(pszInput, 3) * 4);
                else if (pszInput[3] == ':' && CplConv.CPLScanLong(pszInput.Substring(4), 2) % 15 == 0)
                {
                    // This handles the "+HH:MM" form. Minutes that are not a multiple of 15 match
                    // no branch, which leaves TZFlag at 0 while the parse still returns true.
                    psField.Date.TZFlag = (byte)(100 + CplConv.CPLScanLong(pszInput.Substring(1), 2) * 4 + CplConv.CPLScanLong(pszInput.Substring(4), 2) / 15);
                    if (pszInput[0] == '-')
                        psField.Date.TZFlag = (byte)(-1 * (psField.Date.TZFlag - 100) + 100);
                }
                else if (Char.IsDigit(pszInput[3]) && Char.IsDigit(pszInput[4]) && CplConv.CPLScanLong(pszInput.Substring(3), 2) % 15 == 0)
                {
                    // This handles the "+HHMM" form; e.g. "+0530" also gives 122.
                    psField.Date.TZFlag = (byte)(100 + (byte)CplConv.CPLScanLong(pszInput.Substring(1), 2) * 4 + CplConv.CPLScanLong(pszInput.Substring(3), 2) / 15);
                    if (pszInput[0] == '-')
                        psField.Date.TZFlag = (byte)(-1 * (psField.Date.TZFlag - 100) + 100);
                }
                else if (Char.IsDigit(pszInput[3]) && pszInput[4] == '\0' && CplConv.CPLScanLong(pszInput.Substring(2), 2) % 15 == 0)
                {
                    // This handles the "+HMM" form with a single hour digit: in "+530" the hour
                    // comes from one character and the minutes from the next two, again giving
                    // 122.
                    psField.Date.TZFlag = (byte)(100 + (byte)CplConv.CPLScanLong(pszInput.Substring(1), 1) * 4 + CplConv.CPLScanLong(pszInput.Substring(2), 2) / 15);
                    if (pszInput[0] == '-')
                        psField.Date.TZFlag = (byte)(-1 * (psField.Date.TZFlag - 100) + 100);
                }
            }

            return true;
        }

        /// <summary>
        /// Print one value to string
        /// </summary>
        public static void OGRPrintDouble(ref String pszStrBuf, double dfValue)
        {
            // G16 keeps 16 significant digits, which can expose binary rounding as a tail of
            // 999999 or 000001.
            pszStrBuf = String.Format("{0:G16}", dfValue);
            int length = pszStrBuf.Length;
            // Such a tail in text longer than 15 characters triggers a reprint with 15 digits;
            // e.g. "1.000000000000001" becomes "1".
            if (length > 15 && (String.Compare(pszStrBuf.Substring(length - 6), "999999") == 0 || String.Compare(pszStrBuf.Substring(length - 6), "000001") == 0))
            {
                pszStrBuf = String.Format("{0:G15}", dfValue);
            }
        }
    }
}
