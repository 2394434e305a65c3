using System;
using System.Linq;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    //--------------------------------------------------------------------------
    // Class TABFeatureFontBase
    //
    // Base class for labels.  All feature types that need to use a font need
    // to derive from this class.
    //--------------------------------------------------------------------------
    internal class TABFeatureFontBase : ITABFeatureFont
    {
        //static default Font
        private static readonly TABFontDef csDefaultFont = GlobalVariable.MITAB_FONT_DEFAULT;
        protected int m_nFontDefIndex;
        protected TABFontDef m_sFontDef;
        public TABFeatureFontBase()
        {
            // The index stays -1 until set through M_NFontDefIndex.
            m_nFontDefIndex = -1;
            // Starts from the shared default definition; SetFontName then changes this instance's
            // m_sFontDef.
            m_sFontDef = csDefaultFont;
        }

        public virtual int GetFontDefIndex()
        {
            return m_nFontDefIndex;
        }

        public virtual TABFontDef GetFontDefRef()
        {
            return m_sFontDef;
        }

        public virtual string GetFontNameRef()
        {
            return m_sFontDef.szFontName;
        }
        //@memo Set font name.
        //@param pszName new font name. A maximum of 32 characters will be kept.
        public virtual void SetFontName(string pszName)
        {
            // Names of 32 or more characters keep their first 32, so "Arial" stays whole and a
            // 40-character name drops its last 8. A null name throws here.
            if (32 <= pszName.Length)
            {
                m_sFontDef.szFontName = pszName.Substring(0, 32);
            }
            else
                m_sFontDef.szFontName = pszName;
        }

        public virtual void DumpFontDef(Stream fpOut)
        {
            StreamWriter outStart;
            // A null stream sends the dump to standard output.
            if (fpOut == null)
            {
                outStart = new StreamWriter(Console.OpenStandardOutput());
            }
            else
            {
                outStart = new StreamWriter(fpOut);
            }

            outStart.Write("  m_nFontDefIndex       = {0}\n", m_nFontDefIndex);
            outStart.Write("  m_sFontDef.nRefCount  = {0}\n", m_sFontDef.nRefCount);
            outStart.Write("  m_sFontDef.szFontName = '{0}'\n", m_sFontDef.szFontName);
            // Flushing the writer leaves the stream passed in open, so the caller can keep writing
            // to fpOut afterwards.
            outStart.Flush();
        }

        /**
         * @return an int M_nFontDefIndex
         */
        public virtual int M_NFontDefIndex
        {
            get { return m_nFontDefIndex; }
            set { m_nFontDefIndex = value; }
        }

        /**
         * @return a TABFontDef M_sFontDef
         */
        public virtual TABFontDef M_SFontDef
        {
            get { return m_sFontDef; }
            set { m_sFontDef = value; }
        }
    }
}
