using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A .MIF or .MID text file read line by line or written, as MIFFile and the features use it.
    /// GetLine reads the next line (leading blanks dropped) and remembers it for GetLastLine,
    /// which answers null once the end of the file was reached. Coordinates read from the file
    /// go through the Transform clause (GetXTrans, GetYTrans).
    /// </summary>
    internal class MIDDATAFile : IDisposable
    {
        private string m_pszFname;
        private TABAccess m_eAccessMode;
        private StreamReader m_oReader;
        private StreamWriter m_oWriter;
        private Encoding m_oEncoding;

        private string m_szLastRead;
        private string m_szSavedLine;
        private bool m_bEof;

        private string m_pszDelimiter;
        private double m_dfXMultiplier;
        private double m_dfYMultiplier;
        private double m_dfXDisplacement;
        private double m_dfYDisplacement;

        public MIDDATAFile()
            : this(Encoding.Default)
        {
        }

        public MIDDATAFile(Encoding oEncoding)
        {
            m_oEncoding = oEncoding ?? Encoding.Default;
            m_pszDelimiter = "\t";
            m_dfXMultiplier = 1.0;
            m_dfYMultiplier = 1.0;
            m_dfXDisplacement = 0.0;
            m_dfYDisplacement = 0.0;
        }

        /// <summary>
        /// Opens the file for reading, or creates it for writing. Returns 0, or -1 when the file
        /// cannot be opened (or the access is neither).
        /// </summary>
        public int Open(string pszFname, FileAccess pszAccess)
        {
            if (m_oReader != null || m_oWriter != null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed: object already contains an open file");
                return -1;
            }

            try
            {
                if (pszAccess == FileAccess.Read)
                {
                    m_eAccessMode = TABAccess.TABRead;
                    m_oReader = new StreamReader(new FileStream(pszFname, FileMode.Open, FileAccess.Read, FileShare.Read), m_oEncoding);
                }
                else if (pszAccess == FileAccess.Write)
                {
                    m_eAccessMode = TABAccess.TABWrite;
                    // MapInfo text files carry no byte order mark.
                    Encoding oEncoding = m_oEncoding is UTF8Encoding ? new UTF8Encoding(false) : m_oEncoding;
                    m_oWriter = new StreamWriter(new FileStream(pszFname, FileMode.Create, FileAccess.Write, FileShare.Read), oEncoding);
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException))
                    throw;
                return -1;
            }

            m_pszFname = pszFname;
            m_szLastRead = "";
            m_szSavedLine = null;
            m_bEof = false;
            return 0;
        }

        public int Close()
        {
            if (m_oReader != null)
            {
                m_oReader.Close();
                m_oReader = null;
            }
            if (m_oWriter != null)
            {
                m_oWriter.Close();
                m_oWriter = null;
            }
            m_szLastRead = null;
            m_szSavedLine = null;
            m_bEof = true;
            return 0;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Reads the next line without its leading spaces (and tabs, unless tab is the delimiter).
        /// Returns null at the end of the file.
        /// </summary>
        public string GetLine()
        {
            if (m_eAccessMode != TABAccess.TABRead || m_oReader == null)
                return null;

            string pszLine = m_oReader.ReadLine();
            if (pszLine == null)
            {
                m_bEof = true;
                m_szLastRead = "";
                return null;
            }

            int i = 0;
            while (i < pszLine.Length && (pszLine[i] == ' ' || (m_pszDelimiter != "\t" && pszLine[i] == '\t')))
                i++;
            m_szLastRead = pszLine.Substring(i);
            return m_szLastRead;
        }

        /// <summary>
        /// The line read last, or null once the end of the file was reached.
        /// </summary>
        public string GetLastLine()
        {
            if (m_bEof || m_eAccessMode != TABAccess.TABRead)
                return null;
            return m_szLastRead;
        }

        public void SaveLine(string pszLine)
        {
            m_szSavedLine = pszLine;
        }

        public string GetSavedLine()
        {
            return m_szSavedLine;
        }

        /// <summary>
        /// Goes back to the first line.
        /// </summary>
        public void Rewind()
        {
            if (m_oReader == null)
                return;

            // A byte order mark is passed over again, as on the first read.
            byte[] abyPreamble = m_oReader.CurrentEncoding.GetPreamble();
            byte[] abyStart = new byte[abyPreamble.Length];
            m_oReader.BaseStream.Seek(0, SeekOrigin.Begin);
            int nRead = abyPreamble.Length > 0 ? m_oReader.BaseStream.Read(abyStart, 0, abyStart.Length) : 0;
            bool bPreamble = nRead == abyPreamble.Length && abyPreamble.Length > 0;
            for (int i = 0; bPreamble && i < abyPreamble.Length; i++)
                bPreamble = abyStart[i] == abyPreamble[i];
            m_oReader.BaseStream.Seek(bPreamble ? abyPreamble.Length : 0, SeekOrigin.Begin);
            m_oReader.DiscardBufferedData();
            m_szLastRead = "";
            m_bEof = false;
        }

        public void SetDelimiter(string pszDelimiter)
        {
            m_pszDelimiter = pszDelimiter;
        }

        public string GetDelimiter()
        {
            return m_pszDelimiter;
        }

        public void SetTranslation(double dfXMul, double dfYMul, double dfXTran, double dfYTran)
        {
            m_dfXMultiplier = dfXMul;
            m_dfYMultiplier = dfYMul;
            m_dfXDisplacement = dfXTran;
            m_dfYDisplacement = dfYTran;
        }

        public double GetXTrans(double dfX)
        {
            return dfX * m_dfXMultiplier + m_dfXDisplacement;
        }

        public double GetYTrans(double dfY)
        {
            return dfY * m_dfYMultiplier + m_dfYDisplacement;
        }

        /// <summary>
        /// True when the line starts with a MIF geometry keyword, which begins a new feature.
        /// </summary>
        public bool IsValidFeature(string pszString)
        {
            if (pszString == null)
                return false;

            string[] papszToken = pszString.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (papszToken.Length == 0)
                return false;

            switch (papszToken[0].ToUpperInvariant())
            {
                case "NONE":
                case "POINT":
                case "LINE":
                case "PLINE":
                case "REGION":
                case "ARC":
                case "TEXT":
                case "RECT":
                case "ROUNDRECT":
                case "ELLIPSE":
                case "MULTIPOINT":
                case "COLLECTION":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes formatted text. A pattern with String.Format placeholders ({0}) writes one line:
        /// the line end is added unless the text already ends with one. A printf pattern (%d, %s,
        /// %.15g, ...) or text without arguments is written exactly as given, as fprintf would.
        /// Numbers are written with '.' as the decimal point.
        /// </summary>
        public void WriteLine(string pszFormat, params object[] args)
        {
            if (m_eAccessMode != TABAccess.TABWrite || m_oWriter == null)
                return;

            string pszText;
            if (args != null && args.Length > 0 && pszFormat.IndexOf('{') >= 0)
            {
                pszText = string.Format(CultureInfo.InvariantCulture, pszFormat, args);
                if (!pszText.EndsWith("\n", StringComparison.Ordinal))
                    pszText += "\n";
            }
            else if (args != null && args.Length > 0)
            {
                pszText = PrintfFormat(pszFormat, args);
            }
            else
            {
                pszText = pszFormat;
            }

            m_oWriter.Write(pszText);
        }

        /// <summary>
        /// Formats the %d, %i, %s, %g, %f, %e, %x and %% conversions of a printf pattern, with
        /// their flags, width and precision.
        /// </summary>
        private static string PrintfFormat(string pszFormat, object[] args)
        {
            StringBuilder sb = new StringBuilder();
            int iArg = 0;
            for (int i = 0; i < pszFormat.Length; i++)
            {
                char c = pszFormat[i];
                if (c != '%')
                {
                    sb.Append(c);
                    continue;
                }

                int j = i + 1;
                if (j < pszFormat.Length && pszFormat[j] == '%')
                {
                    sb.Append('%');
                    i = j;
                    continue;
                }

                bool bLeft = false, bZero = false;
                while (j < pszFormat.Length && "-+ 0#".IndexOf(pszFormat[j]) >= 0)
                {
                    if (pszFormat[j] == '-') bLeft = true;
                    if (pszFormat[j] == '0') bZero = true;
                    j++;
                }
                int nWidth = 0;
                while (j < pszFormat.Length && char.IsDigit(pszFormat[j]))
                    nWidth = nWidth * 10 + (pszFormat[j++] - '0');
                int nPrecision = -1;
                if (j < pszFormat.Length && pszFormat[j] == '.')
                {
                    nPrecision = 0;
                    j++;
                    while (j < pszFormat.Length && char.IsDigit(pszFormat[j]))
                        nPrecision = nPrecision * 10 + (pszFormat[j++] - '0');
                }
                while (j < pszFormat.Length && "hlL".IndexOf(pszFormat[j]) >= 0)
                    j++;
                if (j >= pszFormat.Length)
                    break;

                char cConv = pszFormat[j];
                object oArg = iArg < args.Length ? args[iArg++] : null;
                string pszValue;
                switch (cConv)
                {
                    case 'd':
                    case 'i':
                        pszValue = Convert.ToInt64(oArg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        break;
                    case 'x':
                    case 'X':
                        pszValue = Convert.ToInt64(oArg, CultureInfo.InvariantCulture).ToString(cConv == 'x' ? "x" : "X", CultureInfo.InvariantCulture);
                        if (nPrecision > 0)
                            pszValue = pszValue.PadLeft(nPrecision, '0');
                        break;
                    case 'f':
                        pszValue = Convert.ToDouble(oArg, CultureInfo.InvariantCulture).ToString("F" + (nPrecision < 0 ? 6 : nPrecision), CultureInfo.InvariantCulture);
                        break;
                    case 'e':
                        pszValue = Convert.ToDouble(oArg, CultureInfo.InvariantCulture).ToString("e" + (nPrecision < 0 ? 6 : nPrecision), CultureInfo.InvariantCulture);
                        break;
                    case 'g':
                    case 'G':
                        pszValue = Convert.ToDouble(oArg, CultureInfo.InvariantCulture).ToString("G" + (nPrecision < 0 ? 6 : Math.Max(nPrecision, 1)), CultureInfo.InvariantCulture);
                        break;
                    case 's':
                        pszValue = Convert.ToString(oArg, CultureInfo.InvariantCulture) ?? "";
                        if (nPrecision >= 0 && pszValue.Length > nPrecision)
                            pszValue = pszValue.Substring(0, nPrecision);
                        break;
                    default:
                        pszValue = Convert.ToString(oArg, CultureInfo.InvariantCulture);
                        break;
                }

                if (pszValue.Length < nWidth)
                    pszValue = bLeft ? pszValue.PadRight(nWidth) : pszValue.PadLeft(nWidth, bZero && cConv != 's' ? '0' : ' ');

                sb.Append(pszValue);
                i = j;
            }
            return sb.ToString();
        }
    }
}
