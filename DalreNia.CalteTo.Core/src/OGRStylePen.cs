/*
 * Holds the parsed values of a PEN style tool and reads them back by parameter. The descriptor
 * table asStylePen and the value array m_pasStyleValue are parallel, both indexed by the
 * OGRSTPenParam number. Parse hands both to the base class to fill the values. The getters then
 * pass the matching descriptor and value to the base class's typed readers.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// PEN style tool. Available parameters: c (color), w (width), p (pattern), id, dp
    /// (perpendicular offset), cap, j (join) and l (priority).
    /// </summary>
    internal class OGRStylePen : OGRStyleTool
    {
        /// <summary>
        /// Filled by Parse; slot i belongs to the parameter that asStylePen[i] describes.
        /// </summary>
        private OGRStyleValue[] m_pasStyleValue;

        /// <summary>
        /// Entry i is the parameter whose OGRSTPenParam value is i.
        /// </summary>
        public OGRStyleParamId[] asStylePen = new OGRStyleParamId[]
        {
            new OGRStyleParamId(0, "c", 0, OGRSType.OGRSTypeString),
            new OGRStyleParamId(1, "w", 1, OGRSType.OGRSTypeDouble),
            new OGRStyleParamId(2, "p", 0, OGRSType.OGRSTypeString),
            new OGRStyleParamId(3, "id", 0, OGRSType.OGRSTypeString),
            new OGRStyleParamId(4, "dp", 1, OGRSType.OGRSTypeDouble),
            new OGRStyleParamId(5, "cap", 0, OGRSType.OGRSTypeString),
            new OGRStyleParamId(6, "j", 0, OGRSType.OGRSTypeString),
            new OGRStyleParamId(7, "l", 0, OGRSType.OGRSTypeInteger)
        };

        public OGRStylePen() : base(OGRSTClassId.OGRSTCPen)
        {
            // ConvertAll replaces each null slot of the new array with its own OGRStyleValue, so
            // every slot holds an object before Parse runs.
            m_pasStyleValue = System.Array.ConvertAll(new OGRStyleValue[(int)OGRSTPenParam.OGRSTPenLast], v => new OGRStyleValue());
        }

        public override int Parse()
        {
            return Parse(asStylePen, m_pasStyleValue, (int)OGRSTPenParam.OGRSTPenLast);
        }

        public string Color(ref int bDefault)
        {
            return GetParamStr(OGRSTPenParam.OGRSTPenColor, ref bDefault);
        }

        public double Width(ref int bDefault)
        {
            // w is marked georeferenced (bGeoref 1) and typed double in the table, so it is read
            // through GetParamDbl.
            return GetParamDbl(OGRSTPenParam.OGRSTPenWidth, ref bDefault);
        }

        public string Pattern(ref int bDefault)
        {
            return GetParamStr(OGRSTPenParam.OGRSTPenPattern, ref bDefault);
        }

        public string Id(ref int bDefault)
        {
            return GetParamStr(OGRSTPenParam.OGRSTPenId, ref bDefault);
        }

        public string GetParamStr(OGRSTPenParam eParam, ref int bValueIsNull)
        {
            // eParam indexes both arrays, so the table order has to match the enum order or the
            // wrong parameter is read.
            return GetParamStr(asStylePen[(int)eParam], m_pasStyleValue[(int)eParam], ref bValueIsNull);
        }

        public double GetParamDbl(OGRSTPenParam eParam, ref int bValueIsNull)
        {
            return GetParamDbl(asStylePen[(int)eParam], m_pasStyleValue[(int)eParam], ref bValueIsNull);
        }
    }
}
