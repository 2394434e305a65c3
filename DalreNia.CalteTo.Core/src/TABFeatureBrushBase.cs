using System;
using System.Globalization;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The brush of a feature: a MapInfo fill pattern (1 is hollow, 2 is solid, 3 to 8 are hatches
    /// and the higher numbers are other patterns), foreground and background colours, and whether
    /// the background is transparent.
    /// This class is normally only used by TABFeature classes.
    /// </summary>
    internal class TABFeatureBrushBase : ITABFeatureBrush
    {
        private static readonly TABBrushDef csDefaultBrush = GlobalVariable.MITAB_BRUSH_DEFAULT;
        protected int m_nBrushDefIndex;
        protected TABBrushDef m_sBrushDef;

        public TABFeatureBrushBase()
        {
            // -1 marks a brush that has not been given an index in the map file yet.
            m_nBrushDefIndex = -1;
            m_sBrushDef = csDefaultBrush;
        }

        public TABBrushDef CsDefaultBrush
        {
            get { return m_sBrushDef; }
            set { m_sBrushDef = value; }
        }

        public int M_nBrushDefIndex
        {
            get { return m_nBrushDefIndex; }
            set { m_nBrushDefIndex = value; }
        }

        public virtual int GetBrushDefIndex()
        {
            return m_nBrushDefIndex;
        }

        public virtual TABBrushDef GetBrushDefRef()
        {
            return m_sBrushDef;
        }

        public virtual int GetBrushFGColor()
        {
            return m_sBrushDef.rgbFGColor;
        }

        public virtual int GetBrushBGColor()
        {
            return m_sBrushDef.rgbBGColor;
        }

        public virtual byte GetBrushPattern()
        {
            return m_sBrushDef.nFillPattern;
        }

        public virtual byte GetBrushTransparent()
        {
            return m_sBrushDef.bTransparentFill;
        }

        public virtual void SetBrushFGColor(int clr)
        {
            m_sBrushDef.rgbFGColor = clr;
        }

        public virtual void SetBrushBGColor(int clr)
        {
            m_sBrushDef.rgbBGColor = clr;
        }

        public virtual void SetBrushPattern(byte val)
        {
            m_sBrushDef.nFillPattern = val;
        }

        public virtual void SetBrushTransparent(byte val)
        {
            m_sBrushDef.bTransparentFill = val;
        }

        /// <summary>
        /// The OGR hatch number of a MapInfo pattern: hollow 1 and the six hatches 3 to 8 have one,
        /// every other pattern reads as 0 (solid).
        /// </summary>
        private static int GetOGRBrushId(int nPattern)
        {
            switch (nPattern)
            {
                case 1: return 1;
                case 3: return 2;
                case 4: return 3;
                case 5: return 5;
                case 6: return 4;
                case 7: return 6;
                case 8: return 7;
                default: return 0;
            }
        }

        /// <summary>
        /// The brush as an OGR style string, e.g. BRUSH(fc:#ff0000,bc:#ffffff,id:"mapinfo-brush-2.ogr-brush-0");
        /// a transparent brush leaves the background colour out.
        /// </summary>
        public virtual string GetBrushStyleString()
        {
            int nOGRStyle = GetOGRBrushId(m_sBrushDef.nFillPattern);

            if (GetBrushTransparent() != 0)
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "BRUSH(fc:#{0:x6},id:\"mapinfo-brush-{1}.ogr-brush-{2}\")",
                    m_sBrushDef.rgbFGColor, m_sBrushDef.nFillPattern, nOGRStyle);
            }

            return string.Format(CultureInfo.InvariantCulture,
                "BRUSH(fc:#{0:x6},bc:#{1:x6},id:\"mapinfo-brush-{2}.ogr-brush-{3}\")",
                m_sBrushDef.rgbFGColor, m_sBrushDef.rgbBGColor, m_sBrushDef.nFillPattern, nOGRStyle);
        }

        /// <summary>
        /// Takes the colours and pattern from the BRUSH part of a style string. Without a
        /// background colour the brush becomes transparent. A mapinfo-brush id gives the pattern as
        /// it is; an ogr-brush id is mapped back to the MapInfo hatch. Without a BRUSH part the brush
        /// is left as it is.
        /// </summary>
        public virtual void SetBrushFromStyleString(string pszStyleString)
        {
            OGRStyleMgr styleManager = new OGRStyleMgr(null);
            styleManager.InitStyleString(pszStyleString);

            int numStyle = styleManager.GetPartCount(null);
            int i;
            OGRStyleTool styleTool = null;
            for (i = 0; i < numStyle; i++)
            {
                styleTool = styleManager.GetPart(i, null);
                if (styleTool != null && styleTool.GetType() == OGRSTClassId.OGRSTCBrush)
                    break;
            }

            if (i >= numStyle)
                return;

            OGRStyleBrush brushTool = (OGRStyleBrush)styleTool;
            int bDefault = 0;

            string pszForeColor = brushTool.ForeColor(ref bDefault);
            if (bDefault == 0 && !string.IsNullOrEmpty(pszForeColor))
                SetBrushFGColor(ParseColor(pszForeColor));

            string pszBackColor = brushTool.BackColor(ref bDefault);
            if (bDefault == 0 && !string.IsNullOrEmpty(pszBackColor))
            {
                SetBrushBGColor(ParseColor(pszBackColor));
                SetBrushTransparent(0);
            }
            else
            {
                SetBrushTransparent(1);
            }

            string pszID = brushTool.Id(ref bDefault);
            if (bDefault != 0 || pszID == null)
                return;

            int nIndex;
            if ((nIndex = pszID.IndexOf("mapinfo-brush-", StringComparison.Ordinal)) != -1)
            {
                string strNumber = new string(pszID.Substring(nIndex + 14).TakeWhile(char.IsDigit).ToArray());
                if (strNumber.Length > 0)
                    SetBrushPattern((byte)int.Parse(strNumber, CultureInfo.InvariantCulture));
            }
            else if ((nIndex = pszID.IndexOf("ogr-brush-", StringComparison.Ordinal)) != -1)
            {
                string strNumber = new string(pszID.Substring(nIndex + 10).TakeWhile(char.IsDigit).ToArray());
                if (strNumber.Length > 0)
                {
                    int nOGRStyle = int.Parse(strNumber, CultureInfo.InvariantCulture);
                    byte nPattern = 2;
                    for (int nMIPattern = 1; nMIPattern <= 8; nMIPattern++)
                    {
                        if (nOGRStyle != 0 && GetOGRBrushId(nMIPattern) == nOGRStyle)
                            nPattern = (byte)nMIPattern;
                    }
                    SetBrushPattern(nPattern);
                }
            }
        }

        /// <summary>
        /// Reads a hex colour with or without a leading '#', e.g. "#00ff00" gives 0x00FF00.
        /// </summary>
        private static int ParseColor(string pszColor)
        {
            string strHex = pszColor[0] == '#' ? pszColor.Substring(1) : pszColor;
            if (strHex.Length > 6)
                strHex = strHex.Substring(0, 6);
            return int.Parse(strHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public virtual void DumpBrushDef(System.IO.FileStream fpOut)
        {
            System.IO.StreamWriter fpOutStream;
            if (fpOut == null)
                fpOutStream = new System.IO.StreamWriter(System.Console.OpenStandardOutput());
            else
                fpOutStream = new System.IO.StreamWriter(fpOut);

            fpOutStream.Write("  m_nBrushDefIndex         = {0}\n", m_nBrushDefIndex);
            fpOutStream.Write("  m_sBrushDef.nRefCount    = {0}\n", m_sBrushDef.nRefCount);
            fpOutStream.Write("  m_sBrushDef.nFillPattern = {0}\n", m_sBrushDef.nFillPattern);
            fpOutStream.Write("  m_sBrushDef.bTransparentFill = {0}\n", m_sBrushDef.bTransparentFill);
            fpOutStream.Write("  m_sBrushDef.rgbFGColor   = {0}\n", m_sBrushDef.rgbFGColor);
            fpOutStream.Write("  m_sBrushDef.rgbBGColor   = {0}\n", m_sBrushDef.rgbBGColor);
            fpOutStream.Flush();
        }
    }
}
