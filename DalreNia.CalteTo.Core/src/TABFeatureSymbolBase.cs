/*
 * Holds one feature's symbol definition (symbol number, point size and packed RGB color) and the
 * index under which that definition is read from or written to a .MAP file. It also converts that
 * definition to and from OGR style strings. A new instance starts with index -1 and the default
 * definition. TABPoint keeps one instance and forwards all its symbol getters, setters, style and
 * dump calls to it. Its MAP read sets the index from the object header and fills the definition
 * through ReadSymbolDef, and its MAP write stores the index that WriteSymbolDef returns.
 */
using System;
using System.IO;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    class TABFeatureSymbolBase : ITABFeatureSymbol
    {
        // DO NOT MODIFY DIRECTLY BECAUSE OF REFERENCE TYPES
        protected int m_nSymbolDefIndex;
        /// <summary>
        /// The definition that every getter, setter, style conversion and dump in this class reads
        /// or writes; the clones in TABPoint and TABFontPoint assign it from the source feature's
        /// GetSymbolDefRef().
        /// </summary>
        protected TABSymbolDef m_sSymbolDef;

        static readonly
          TABSymbolDef csDefaultSymbol = GlobalVariable.MITAB_SYMBOL_DEFAULT;

        public TABFeatureSymbolBase()
        {
            // TABFontPoint also sets -1 when its symbol fields come straight from the font point
            // object header rather than from an indexed definition.
            m_nSymbolDefIndex = -1;
            m_sSymbolDef = csDefaultSymbol;
        }

        public virtual int GetSymbolDefIndex()
        {
            return m_nSymbolDefIndex;
        }

        public virtual TABSymbolDef GetSymbolDefRef()
        {
            return m_sSymbolDef;
        }

        public virtual Int16 GetSymbolNo()
        {
            return m_sSymbolDef.nSymbolNo;
        }
        public virtual Int16 GetSymbolSize()
        {
            return m_sSymbolDef.nPointSize;
        }

        public virtual int GetSymbolColor()
        {
            return m_sSymbolDef.rgbColor;
        }

        public virtual void SetSymbolNo(Int16 val)
        {
            m_sSymbolDef.nSymbolNo = val;
        }

        public virtual void SetSymbolSize(Int16 val)
        {
            m_sSymbolDef.nPointSize = val;
        }

        public virtual void SetSymbolColor(int clr)
        {
            m_sSymbolDef.rgbColor = clr;
        }

        //
        // Style string metrics
        // -----------------------------------------------
        // Angle      a    0..360 anticlockwise
        // Color      c    #rrggbb
        // Size       s    points
        // Id         id   "mapinfo-sym-<n>.ogr-sym-<n>"
        //
        public virtual String GetSymbolStyleString(double dfAngle)
        {
            string pszStyleString = null;
            // Symbol numbers 31 to 46, 49 and 50 are mapped below; any other number, 47 and 48
            // included, keeps OGR number 1.
            int nMIFSymbolNo = 1;  // Style 1 is a round dot
            // Numbers 33, 39, 37 and 43 reuse the OGR shapes of 32, 38, 36 and 42 but add a base
            // rotation of 45 or 180 degrees.
            int angle = 0;

            // Translate MapInfo standard symbols to OGR symbol numbers
            if (m_sSymbolDef.nSymbolNo == 31)
                nMIFSymbolNo = 0;
            else if (m_sSymbolDef.nSymbolNo == 32)
                nMIFSymbolNo = 6;
            else if (m_sSymbolDef.nSymbolNo == 33)
            {
                angle = 45;
                nMIFSymbolNo = 6;
            }
            else if (m_sSymbolDef.nSymbolNo == 34)
                nMIFSymbolNo = 4;
            else if (m_sSymbolDef.nSymbolNo == 35)
                nMIFSymbolNo = 10;
            else if (m_sSymbolDef.nSymbolNo == 36)
                nMIFSymbolNo = 8;
            else if (m_sSymbolDef.nSymbolNo == 37)
            {
                angle = 180;
                nMIFSymbolNo = 8;
            }
            else if (m_sSymbolDef.nSymbolNo == 38)
                nMIFSymbolNo = 5;
            else if (m_sSymbolDef.nSymbolNo == 39)
            {
                angle = 45;
                nMIFSymbolNo = 5;
            }
            else if (m_sSymbolDef.nSymbolNo == 40)
                nMIFSymbolNo = 3;
            else if (m_sSymbolDef.nSymbolNo == 41)
                nMIFSymbolNo = 9;
            else if (m_sSymbolDef.nSymbolNo == 42)
                nMIFSymbolNo = 7;
            else if (m_sSymbolDef.nSymbolNo == 43)
            {
                angle = 180;
                nMIFSymbolNo = 7;
            }
            else if (m_sSymbolDef.nSymbolNo == 44)
                nMIFSymbolNo = 6;
            else if (m_sSymbolDef.nSymbolNo == 45)
                nMIFSymbolNo = 8;
            else if (m_sSymbolDef.nSymbolNo == 46)
                nMIFSymbolNo = 4;
            else if (m_sSymbolDef.nSymbolNo == 49)
                nMIFSymbolNo = 1;
            else if (m_sSymbolDef.nSymbolNo == 50)
                nMIFSymbolNo = 2;

            // The caller's angle is truncated toward zero, not rounded, before it is added: symbol
            // 37 with dfAngle 30.7 gives a:210 and OGR number 8. The sum is not wrapped, so it can
            // exceed 360.
            angle += (int)dfAngle;

            // Color goes out as six zero-padded lowercase hex digits, so rgbColor 255 becomes
            // #0000ff. The id carries both the MapInfo number and the mapped OGR number, for
            // example mapinfo-sym-37.ogr-sym-8.
            pszStyleString = CPLString.CPLSPrintf("SYMBOL(a:{0},c:#{1:x6},s:{2}pt,id:\"mapinfo-sym-{3}.ogr-sym-{4}\")",
                                                         angle, m_sSymbolDef.rgbColor,
                                                         m_sSymbolDef.nPointSize,
                                                         m_sSymbolDef.nSymbolNo,
                                                         nMIFSymbolNo);
            return pszStyleString;
        }

        /// <summary>
        /// Only the first SYMBOL part of the style string is used. The symbol number, size and
        /// color each keep their current value when that part does not supply them, and the size
        /// also does when it is zero.
        /// </summary>
        public virtual void SetSymbolFromStyleString(String pszStyleString)
        {
            int nParts, iPart;
            string pszId;
            int MapInfoNo = 0;
            int ogrNo = 0;
            string pszColor;
            int rgbColor = 0;
            double dfSize = 0.0;

            OGRStyleMgr poStyleMgr = new OGRStyleMgr();
            OGRStyleTool poTool = null;

            poStyleMgr.InitStyleString(pszStyleString);
            nParts = poStyleMgr.GetPartCount();

            // When no part is a symbol tool, the loop ends with iPart equal to nParts, and the
            // check below returns with nothing changed.
            for (iPart = 0; iPart < nParts; iPart++)
            {
                poTool = poStyleMgr.GetPart(iPart);
                if (poTool.GetType() == OGRSTClassId.OGRSTCSymbol)
                    break;
            }

            if (!(iPart < nParts))
                return;

            OGRStyleSymbol poSymbol = (OGRStyleSymbol)poTool;
            // Sizes are requested in points so that the Size() read below is in the same unit as
            // the stored point size.
            poSymbol.SetUnit(OGRSTUnitId.OGRSTUPoints, 2834.64);

            int ntmp = 0;
            // A nonzero flag from Id() is treated as no id, which leaves the symbol number
            // unchanged.
            pszId = poSymbol.Id(ref ntmp);
            if (ntmp != 0)
                pszId = null;

            if (pszId != null &&
                (pszId.StartsWith("mapinfo-sym-", StringComparison.Ordinal) ||
                 pszId.StartsWith("ogr-sym-", StringComparison.Ordinal)))
          {
              string tmpStr;
              if (pszId.StartsWith("mapinfo-sym-", StringComparison.Ordinal))
              {
                  // Only the digits directly after the prefix count, so mapinfo-sym-37.ogr-sym-8
                  // yields 37. The byte cast keeps the low eight bits, so 300 would store 44.
                  tmpStr = new string(pszId.Substring(12).TakeWhile(char.IsDigit).ToArray());
                  if (int.TryParse(tmpStr, out MapInfoNo))
                      SetSymbolNo((byte)MapInfoNo);
              }
              else if (pszId.StartsWith("ogr-sym-", StringComparison.Ordinal))
              {
                  tmpStr = new string(pszId.Substring(8).TakeWhile(char.IsDigit).ToArray());
                  int.TryParse(tmpStr, out ogrNo);
                  // OGR numbers 0 to 10 map back to the MapInfo numbers in the table; any other
                  // value leaves the symbol number as it was.
                  switch (ogrNo)
                  {
                      /* Table for TABFont (the only supported ogr symbols)
                       * 
                       * ogr symb no | Mapinfo symb no | associated symbol
                       * ------------|-----------------|--------------------
                       *        0    |   31            | (star no1)
                       *        1    |   49            | (small round)
                       *        2    |   50            | (big round)
                       *        3    |   40            | (empty square)
                       *        4    |   34            | (full square)
                       *        5    |   38            | (star 5 branches)
                       *        6    |   32            | (cross)
                       *        7    |   42            | (vertical bar)
                       *        8    |   36            | (horizontal bar)
                       *        9    |   41            | (dark square)
                       *        10   |   35            | (underline square)
                       */
                      case 0:
                          SetSymbolNo(31);
                          break;
                      case 1:
                          SetSymbolNo(49);
                          break;
                      case 2:
                          SetSymbolNo(50);
                          break;
                      case 3:
                          SetSymbolNo(40);
                          break;
                      case 4:
                          SetSymbolNo(34);
                          break;
                      case 5:
                          SetSymbolNo(38);
                          break;
                      case 6:
                          SetSymbolNo(32);
                          break;
                      case 7:
                          SetSymbolNo(42);
                          break;
                      case 8:
                          SetSymbolNo(36);
                          break;
                      case 9:
                          SetSymbolNo(41);
                          break;
                      case 10:
                          SetSymbolNo(35);
                          break;
                  }
              }
          }

            // ntmp is reused from the id read. A zero size keeps the current one, and the cast
            // drops any fraction, so 12.9 becomes 12.
            dfSize = poSymbol.Size(ref ntmp);
            if (dfSize != 0.0)
            {
                SetSymbolSize((short)dfSize);
            }

            pszColor = poSymbol.Color(ref ntmp);
            if (pszColor != null)
            {
              // A leading # is removed before the text goes to strtol16, so #ff0000 and ff0000
              // give the same color.
              if (pszColor[0] == '#')
              {
                  rgbColor = GlobalFunction.strtol16(pszColor.Substring(1).ToCharArray());
              }
              else
              {
                  rgbColor = GlobalFunction.strtol16(pszColor.ToCharArray());
              }
                SetSymbolColor(rgbColor);
            }
        }

        //--------------------------------------------------------------------
        // DumpSymbolDef()
        //------------------------------------------------------------------
        public void DumpSymbolDef(Stream fpOut)
        {
            StreamWriter hFile;

            // The writer is flushed at the end; the stream passed in is left open for the caller.
            hFile = fpOut == null ? new StreamWriter(Console.OpenStandardOutput()) : new StreamWriter(fpOut);

            // Labels are padded to one width so the values line up, and every line ends with a
            // bare newline on any platform.
            hFile.Write("  m_nSymbolDefIndex       = {0}\n", m_nSymbolDefIndex);
            hFile.Write("  m_sSymbolDef.nRefCount  = {0}\n", m_sSymbolDef.nRefCount);
            hFile.Write("  m_sSymbolDef.nSymbolNo  = {0}\n", m_sSymbolDef.nSymbolNo);
            hFile.Write("  m_sSymbolDef.nPointSize = {0}\n", m_sSymbolDef.nPointSize);
            hFile.Write("  m_sSymbolDef._unknown_  = {0}\n", (int)m_sSymbolDef._nUnknownValue_);
            hFile.Write("  m_sSymbolDef.rgbColor   = {0} ({1})\n", m_sSymbolDef.rgbColor, m_sSymbolDef.rgbColor); 

            if (fpOut == null)
                hFile.Close();
            else
                hFile.Flush();
        }

        /// <summary>
        /// TABPoint sets the index through this property when it reads the symbol id from a .MAP
        /// object header and when WriteSymbolDef returns a new index.
        /// </summary>
        public virtual int M_NSymbolDefIndex
        {
            get { return m_nSymbolDefIndex; }
            set { m_nSymbolDefIndex = value; }
        }

        /// <summary>
        /// Assigning here replaces the whole definition object; the clone methods in TABPoint and
        /// TABFontPoint use it to carry the symbol over to the new feature.
        /// </summary>
        public virtual TABSymbolDef M_SSymbolDef
        {
            get { return m_sSymbolDef; }
            set { m_sSymbolDef = value; }
        }
    }
}
