/*
 * Gives line-like features a pen by forwarding every pen getter and setter to one
 * TABFeaturePenBase member, which holds the pen definition and its index. It also reads the MIF
 * lines that follow a geometry. The PEN clause is handled here, and any other clause goes to the
 * virtual ReadMIFClause, which subclasses override for their own clauses.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A feature drawn with a pen only (polyline, arc, text): the pen calls go to its
    /// TABFeaturePenBase, as TABRegion does for its pen and brush.
    /// </summary>
    internal class TABPenFeature : TABFeature, ITABFeaturePen
    {
        /// <summary>
        /// Created in the constructor and not replaced in this class, so the feature's pen state is
        /// the state of this object.
        /// </summary>
        protected TABFeaturePenBase m_featurePen;

        public TABPenFeature(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            m_featurePen = new TABFeaturePenBase();
        }

        /// <summary>
        /// Both accessors act on the delegate's default pen; this class keeps no pen of its own.
        /// </summary>
        public TABPenDef CsDefaultPen
        {
            get { return m_featurePen.CsDefaultPen; }
            set { m_featurePen.CsDefaultPen = value; }
        }

        /// <summary>
        /// Index of the pen in the .MAP drawing tools; the geometry read and write code sets it
        /// from and into object headers.
        /// </summary>
        public int M_nPenDefIndex
        {
            get { return m_featurePen.M_nPenDefIndex; }
            set { m_featurePen.M_nPenDefIndex = value; }
        }

        /// <summary>
        /// Each pen member is virtual, so a subclass can override it while the default stays a
        /// plain forward.
        /// </summary>
        public virtual int GetPenDefIndex()
        {
            return m_featurePen.GetPenDefIndex();
        }

        public virtual TABPenDef GetPenDefRef()
        {
            return m_featurePen.GetPenDefRef();
        }

        public virtual byte GetPenWidthPixel()
        {
            return m_featurePen.GetPenWidthPixel();
        }

        public virtual double GetPenWidthPoint()
        {
            return m_featurePen.GetPenWidthPoint();
        }

        public virtual int GetPenWidthMIF()
        {
            return m_featurePen.GetPenWidthMIF();
        }

        public virtual byte GetPenPattern()
        {
            return m_featurePen.GetPenPattern();
        }

        public virtual int GetPenColor()
        {
            return m_featurePen.GetPenColor();
        }

        public virtual string GetPenStyleString()
        {
            return m_featurePen.GetPenStyleString();
        }

        public virtual void SetPenWidthPixel(byte val)
        {
            m_featurePen.SetPenWidthPixel(val);
        }

        public virtual void SetPenWidthPoint(double val)
        {
            m_featurePen.SetPenWidthPoint(val);
        }

        public virtual void SetPenWidthMIF(int val)
        {
            m_featurePen.SetPenWidthMIF(val);
        }

        public virtual void SetPenPattern(byte val)
        {
            m_featurePen.SetPenPattern(val);
        }

        public virtual void SetPenColor(int clr)
        {
            m_featurePen.SetPenColor(clr);
        }

        public virtual void SetPenFromStyleString(string pszStyleString)
        {
            m_featurePen.SetPenFromStyleString(pszStyleString);
        }

        public virtual void DumpPenDef(FileStream fpOut)
        {
            m_featurePen.DumpPenDef(fpOut);
        }

        /// <summary>
        /// Reads the clauses that follow a geometry in a MIF file up to the next feature, handing
        /// each tokenized line to ReadMIFClause. PEN (width, pattern, colour) is read here.
        /// </summary>
        protected void ReadMIFClauses(MIDDATAFile fp)
        {
            string pszLine;
            // Stops at end of file or at the first line that starts a new feature.
            while ((pszLine = fp.GetLine()) != null && !fp.IsValidFeature(pszLine))
            {
                // Brackets, spaces and commas all separate tokens, so "Pen (1,2,0)" becomes Pen,
                // 1, 2, 0, which gives the four tokens the PEN branch needs.
                System.Collections.Generic.List<string> papszToken =
                    CPLString.CSLTokenizeStringComplex(pszLine, "() ,", true, false);
                // A blank line gives no tokens and is skipped.
                if (papszToken.Count == 0)
                    continue;

                // Only the first three letters are compared, after upper-casing, so the keyword's
                // case does not matter.
                if (GlobalFunction.EQUALN(papszToken[0].ToUpperInvariant(), "PEN", 3))
                {
                    // A PEN clause with any other token count is ignored without an error.
                    if (papszToken.Count == 4)
                    {
                        // int.Parse throws FormatException on a non-integer token, and the pattern
                        // is cut down to a byte.
                        SetPenWidthMIF(int.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture));
                        SetPenPattern((byte)int.Parse(papszToken[2], System.Globalization.CultureInfo.InvariantCulture));
                        SetPenColor(int.Parse(papszToken[3], System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    ReadMIFClause(papszToken, fp);
                }
            }
        }

        /// <summary>
        /// A clause other than PEN after the geometry; the kinds that have more override this.
        /// </summary>
        protected virtual void ReadMIFClause(System.Collections.Generic.List<string> papszToken, MIDDATAFile fp)
        {
        }
    }
}
