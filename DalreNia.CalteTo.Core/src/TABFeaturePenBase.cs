/*
 * Holds one pen definition (pixel width, point width, line pattern and color) plus an index, and
 * converts it to and from two text forms. One form is MIF widths, where values above 10 carry
 * point widths. The other is style strings such as
 * PEN(w:...,c:#...,id:"mapinfo-pen-N.ogr-pen-M",p:"...px"). GetPenStyleString maps the pattern
 * number to a style id and dash list through one table. SetPenFromStyleString parses a style
 * string back, preferring the pattern number in the id over the dash list. The width setters clamp
 * their input and reset the other width field.
 */
using System;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Class to manage .MIF Pen definitions.
    ///
    /// This class is normally only used by TABFeature classes.
    /// Call GetPenDefRef to get a copy of the raw MapInfo line style definition.
    /// </summary>
    ///
    internal class TABFeaturePenBase : ITABFeaturePen
    {
        /// <summary>
        /// Every new instance starts from this shared definition. The constructor assigns it to
        /// m_sPenDef, and every later setter writes through m_sPenDef.
        /// </summary>
        private static readonly TABPenDef csDefaultPen = GlobalVariable.MITAB_PEN_DEFAULT;
        /// <summary>
        /// Index in MIF file of this Pen definition
        /// </summary>
        protected int m_nPenDefIndex;
        /// <summary>
        /// Pen definition
        /// </summary>
        protected TABPenDef m_sPenDef;

        public TABFeaturePenBase()
        {
            // Stays -1 unless a caller sets it through M_nPenDefIndex.
            m_nPenDefIndex = -1;
            m_sPenDef = csDefaultPen;
        }
        // SET/GET methods

        public TABPenDef CsDefaultPen
        {
            // Despite the property's name, this reads and replaces m_sPenDef, the current pen
            // definition, not the static csDefaultPen.
            get { return m_sPenDef; }
            set { m_sPenDef = value; }
        }

        public int M_nPenDefIndex
        {
            get { return m_nPenDefIndex; }
            set { m_nPenDefIndex = value; }
        }

        public virtual int GetPenDefIndex()
        {
            return m_nPenDefIndex;
        }

        public virtual TABPenDef GetPenDefRef()
        {
            return m_sPenDef;
        }

        public virtual byte GetPenWidthPixel()
        {
            return m_sPenDef.nPixelWidth;
        }

        public virtual double GetPenWidthPoint()
        {
            // nPointWidth is kept in tenths of a point, so a stored 15 returns 1.5.
            return (double)m_sPenDef.nPointWidth / 10.0;
        }

        public virtual int GetPenWidthMIF()
        {
            // A point width is encoded as tenths plus 10, so any result above 10 means points and
            // 1 to 7 means pixels. Example: nPointWidth 15 gives 25, and SetPenWidthMIF(25)
            // restores 15.
            return (m_sPenDef.nPointWidth > 0) ?
                     m_sPenDef.nPointWidth + 10 : m_sPenDef.nPixelWidth;
        }

        public virtual string GetPenStyleString()
        {
            string pszStyle = null;
            int nStyleId = 0;
            string pszDash = null;

            // Patterns 1 and 2 and any unknown number get no dash list. Patterns 7 and 8 emit the
            // same "12 2", so when there is no id, that dash parses back as 7.
            switch (GetPenPattern())
            {
                case 1: nStyleId = 1;
                    break;
                case 2: nStyleId = 0;
                    break;
                case 3: nStyleId = 3; pszDash = "1 1";
                    break;
                case 4: nStyleId = 3; pszDash = "2 1";
                    break;
                case 5: nStyleId = 3; pszDash = "3 1";
                    break;
                case 6: nStyleId = 3; pszDash = "6 1";
                    break;
                case 7: nStyleId = 4; pszDash = "12 2";
                    break;
                case 8: nStyleId = 4; pszDash = "12 2";
                    break;
                case 9: nStyleId = 3; pszDash = "4 3";
                    break;
                case 10: nStyleId = 5; pszDash = "1 4";
                    break;
                case 11: nStyleId = 3; pszDash = "4 6";
                    break;
                case 12: nStyleId = 3; pszDash = "6 4";
                    break;
                case 13: nStyleId = 4; pszDash = "12 12";
                    break;
                case 14: nStyleId = 6; pszDash = "8 2 1 2";
                    break;
                case 15: nStyleId = 6; pszDash = "12 1 1 1";
                    break;
                case 16: nStyleId = 6; pszDash = "12 1 3 1";
                    break;
                case 17: nStyleId = 6; pszDash = "24 6 4 6";
                    break;
                case 18: nStyleId = 7; pszDash = "24 3 3 3 3 3";
                    break;
                case 19: nStyleId = 7; pszDash = "24 3 3 3 3 3 3 3";
                    break;
                case 20: nStyleId = 7; pszDash = "6 3 1 3 1 3";
                    break;
                case 21: nStyleId = 7; pszDash = "12 2 1 2 1 2";
                    break;
                case 22: nStyleId = 7; pszDash = "12 2 1 2 1 2 1 2";
                    break;
                case 23: nStyleId = 6; pszDash = "4 1 1 1";
                    break;
                case 24: nStyleId = 7; pszDash = "4 1 1 1 1";
                    break;
                case 25: nStyleId = 6; pszDash = "4 1 1 1 2 1 1 1";
                    break;
                default: nStyleId = 0;
                    break;
            }

            if (!string.IsNullOrEmpty(pszDash))
            {
                // The point form truncates to whole points: nPointWidth 15 gives 1.5, which is
                // written as 1. Color is formatted as six hex digits, so 0xFF0000 becomes ff0000.
                // Example: pattern 3 at pixel width 2 fills the template as w:2px, id
                // "mapinfo-pen-3.ogr-pen-3" and p:"1 1px".
                if (m_sPenDef.nPointWidth > 0)
                {
                    const string strFormat = "PEN(w:{0}pt,c:#{1:x6},id:\"mapinfo-pen-{2}.ogr-pen-{3}\",p:\"{4}px\")";
                    pszStyle = CPLString.CPLSPrintf(strFormat, (int)GetPenWidthPoint(), m_sPenDef.rgbColor, GetPenPattern(), nStyleId, pszDash);
                }
                else
                {
                    const string strFormat = "PEN(w:{0}px,c:#{1:x6},id:\"mapinfo-pen-{2}.ogr-pen-{3}\",p:\"{4}px\")";
                    pszStyle = CPLString.CPLSPrintf(strFormat, GetPenWidthPixel(), m_sPenDef.rgbColor, GetPenPattern(), nStyleId, pszDash);
                }
            }
            else
            {
                if (m_sPenDef.nPointWidth > 0)
                {
                    const string strFormat = "PEN(w:{0}pt,c:#{1:x6},id:\"mapinfo-pen-{2}.ogr-pen-{3}\")";
                    pszStyle = CPLString.CPLSPrintf(strFormat, (int)GetPenWidthPoint(), m_sPenDef.rgbColor, GetPenPattern(), nStyleId);
                }
                else
                {
                    const string strFormat = "PEN(w:{0}px,c:#{1:x6},id:\"mapinfo-pen-{2}.ogr-pen-{3}\")";
                    pszStyle = CPLString.CPLSPrintf(strFormat, GetPenWidthPixel(), m_sPenDef.rgbColor, GetPenPattern(), nStyleId);
                }
            }
            return pszStyle;
        }

        public virtual byte GetPenPattern()
        {
            return m_sPenDef.nLinePattern;
        }

        public virtual int GetPenColor()
        {
            return m_sPenDef.rgbColor;
        }

        public virtual void SetPenWidthPixel(byte val)
        {
            // Clamps to 1 through 7, so 0 becomes 1 and 9 becomes 7. Clearing the point width
            // makes GetPenWidthMIF and GetPenStyleString use this pixel width.
            m_sPenDef.nPixelWidth = (byte)Math.Min(Math.Max(val, (byte)1), (byte)7);
            m_sPenDef.nPointWidth = 0;
        }

        public virtual void SetPenWidthPoint(double val)
        {
            // Converts points to tenths, truncates, and clamps to 1 through 2037. Example: 2.75
            // points is stored as 27.
            m_sPenDef.nPointWidth = Math.Min(Math.Max((int)(val * 10.0), (int)1), (int)2037);
            m_sPenDef.nPixelWidth = 1;
        }

        public virtual void SetPenWidthMIF(int val)
        {
            // Above 10 is the point encoding: 25 becomes 15 tenths, capped at 2037. Otherwise the
            // value is a pixel width clamped to 1 through 7, so 10 gives 7 and 0 gives 1.
            if (val > 10)
            {
                m_sPenDef.nPointWidth = Math.Min((int)(val - 10), (int)2037);
                m_sPenDef.nPixelWidth = 0;
            }
            else
            {
                m_sPenDef.nPixelWidth = (byte)Math.Min(Math.Max(val, 1), (int)7);
                m_sPenDef.nPointWidth = 0;
            }
        }

        public virtual void SetPenPattern(byte val)
        {
            m_sPenDef.nLinePattern = (byte)val;
        }

        public virtual void SetPenColor(int clr)
        {
            m_sPenDef.rgbColor = clr;
        }

        public virtual void SetPenFromStyleString(string pszStyleString)
        {
            OGRStyleMgr styleManager = new OGRStyleMgr(null);
            styleManager.InitStyleString(pszStyleString);

            // Scans the parsed parts for the first one of class OGRSTCPen and stops at it.
            int numStyle = styleManager.GetPartCount(null);
            int i;
            OGRStyleTool styleTool = null;
            for (i = 0; i < numStyle; i++)
            {
                styleTool = styleManager.GetPart(i, null);
                if (styleTool.GetType() == OGRSTClassId.OGRSTCPen)
                    break;
            }

            // With no pen part, including an empty part list, the method returns and the pen is
            // left untouched.
            if (i >= numStyle)
                return;

            OGRStylePen penTool = (OGRStylePen)styleTool;
            // Sets the tool's units to points at scale 1.0 before any width is read.
            penTool.SetUnit(OGRSTUnitId.OGRSTUPoints, 1.0);

            int bDefault = 0;
            string pszID = penTool.Id(ref bDefault);
            // A nonzero bDefault means the id was not given, so the pattern is later taken from
            // the dash list instead.
            if (bDefault != 0)
                pszID = null;

            // A zero width leaves both widths as they are. Values above 10 are taken as points: 12
            // becomes SetPenWidthPoint(12), stored as 120. Smaller values become pixels through a
            // byte cast, so 2.5 gives 2, then the pixel clamp applies.
            if (penTool.Width(ref bDefault) != 0)
            {
                double penWidth = penTool.Width(ref bDefault);
                if (penWidth > 10)
                    SetPenWidthPoint(penWidth);
                else
                    SetPenWidthPixel((byte)penWidth);
            }

            string colorString = penTool.Color(ref bDefault);
            if (colorString != null)
            {
                int nColor;
                // A leading '#' is removed before the remaining text is passed to
                // GlobalFunction.strtol16.
                if (colorString[0] == '#')
                {
                    string color = colorString.Substring(1);
                    nColor = GlobalFunction.strtol16(color.ToCharArray());
                }
                else
                {
                    nColor = GlobalFunction.strtol16(colorString.ToCharArray());
                }
                SetPenColor(nColor);
            }

            // An id containing either prefix decides the pattern, and the dash list is ignored.
            // "mapinfo-pen-" is checked first, so "mapinfo-pen-5.ogr-pen-3" yields 5.
            if (pszID != null && (pszID.IndexOf("mapinfo-pen-") != -1 || pszID.IndexOf("ogr-pen-") != -1))
            {
                string strSubString;
                int nIndex;
                if ((nIndex = pszID.IndexOf("mapinfo-pen-")) != -1)
                {
                    strSubString = pszID.Substring(nIndex);
                    // Skips the 12-character prefix and keeps the digits that follow. If no digit
                    // follows, Convert.ToInt32 receives an empty string and throws
                    // FormatException.
                    string strNumber = new string(strSubString.Substring(12).TakeWhile(char.IsDigit).ToArray());
                    int nTempPenPattern = Convert.ToInt32(strNumber);
                    SetPenPattern((byte)nTempPenPattern);
                }
                else if ((nIndex = pszID.IndexOf("ogr-pen-")) != -1)
                {
                    strSubString = pszID.Substring(nIndex);
                    // Skips the 8-character prefix. A style id of 0 maps to pattern 2, matching
                    // GetPenStyleString, which writes ogr-pen-0 for pattern 2.
                    string strNumber = new string(strSubString.Substring(8).TakeWhile(char.IsDigit).ToArray());
                    int nTempPenPattern = Convert.ToInt32(strNumber);
                    nTempPenPattern = Convert.ToInt32(strNumber);
                    if (nTempPenPattern == 0)
                    {
                        nTempPenPattern = 2;
                    }
                    SetPenPattern((byte)nTempPenPattern);
                }
            }
            else
            {
                // The dash list must match one table entry exactly. Any other text, or a missing
                // pattern, leaves nLinePattern unchanged. "24 4" maps to 8 even though pattern 8
                // is written as "12 2".
                string pszDash = penTool.Pattern(ref bDefault);
                if (bDefault != 0)
                    pszDash = null;
                else
                {
                    if (string.Compare(pszDash, "1 1") == 0) SetPenPattern(3);
                    else if (string.Compare(pszDash, "2 1") == 0) SetPenPattern(4);
                    else if (string.Compare(pszDash, "3 1") == 0) SetPenPattern(5);
                    else if (string.Compare(pszDash, "6 1") == 0) SetPenPattern(6);
                    else if (string.Compare(pszDash, "12 2") == 0) SetPenPattern(7);
                    else if (string.Compare(pszDash, "24 4") == 0) SetPenPattern(8);
                    else if (string.Compare(pszDash, "4 3") == 0) SetPenPattern(9);
                    else if (string.Compare(pszDash, "1 4") == 0) SetPenPattern(10);
                    else if (string.Compare(pszDash, "4 6") == 0) SetPenPattern(11);
                    else if (string.Compare(pszDash, "6 4") == 0) SetPenPattern(12);
                    else if (string.Compare(pszDash, "12 12") == 0) SetPenPattern(13);
                    else if (string.Compare(pszDash, "8 2 1 2") == 0) SetPenPattern(14);
                    else if (string.Compare(pszDash, "12 1 1 1") == 0) SetPenPattern(15);
                    else if (string.Compare(pszDash, "12 1 3 1") == 0) SetPenPattern(16);
                    else if (string.Compare(pszDash, "24 6 4 6") == 0) SetPenPattern(17);
                    else if (string.Compare(pszDash, "24 3 3 3 3 3") == 0) SetPenPattern(18);
                    else if (string.Compare(pszDash, "24 3 3 3 3 3 3 3") == 0) SetPenPattern(19);
                    else if (string.Compare(pszDash, "6 3 1 3 1 3") == 0) SetPenPattern(20);
                    else if (string.Compare(pszDash, "12 2 1 2 1 2") == 0) SetPenPattern(21);
                    else if (string.Compare(pszDash, "12 2 1 2 1 2 1 2") == 0) SetPenPattern(22);
                    else if (string.Compare(pszDash, "4 1 1 1") == 0) SetPenPattern(23);
                    else if (string.Compare(pszDash, "4 1 1 1 1") == 0) SetPenPattern(24);
                    else if (string.Compare(pszDash, "4 1 1 1 2 1 1 1") == 0) SetPenPattern(25);
                }
            }
        }
        /// <summary>
        /// A null stream writes to standard output. The writer is flushed and fpOut is left open,
        /// so the caller can keep using that stream.
        /// </summary>
        public virtual void DumpPenDef(System.IO.FileStream fpOut)
        {
            System.IO.StreamWriter fpOutStream;
            if (fpOut == null)
                fpOutStream = new System.IO.StreamWriter(System.Console.OpenStandardOutput());
            else
                fpOutStream = new System.IO.StreamWriter(fpOut);

            // Lines end with "\n" whatever the platform.
            fpOutStream.Write("  m_nPenDefIndex         = {0}\n", m_nPenDefIndex);
            fpOutStream.Write("  m_sPenDef.nRefCount    = {0}\n", m_sPenDef.nRefCount);
            fpOutStream.Write("  m_sPenDef.nPixelWidth  = {0}\n", m_sPenDef.nPixelWidth);
            fpOutStream.Write("  m_sPenDef.nLinePattern = {0}\n", m_sPenDef.nLinePattern);
            fpOutStream.Write("  m_sPenDef.nPointWidth  = {0}\n", m_sPenDef.nPointWidth);
            // Both placeholders receive rgbColor, so the color prints twice in decimal.
            fpOutStream.Write("  m_sPenDef.rgbColor     = {0} ({1})\n",
                 m_sPenDef.rgbColor, m_sPenDef.rgbColor);
            fpOutStream.Flush();
        }
    }
}
