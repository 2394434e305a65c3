/*
 * Holds the settings of a brush style. The table asStyleBrush describes eight parameters, and the
 * array m_pasStyleValue holds one value per parameter in the same order. The inherited Parse fills
 * the values. The fore color, back color and id accessors read them through GetParamStr, which
 * uses one index into both arrays.
 */
namespace DalreNia.CalteTo.Core
{
    /************************************************************************/
    /*                            OGRStyleBrush()                           */
    /************************************************************************/

    internal class OGRStyleBrush : OGRStyleTool
    {
        /// <summary>
        /// Parallel to asStyleBrush: the value at position i belongs to the descriptor at position
        /// i.
        /// </summary>
        private OGRStyleValue[] m_pasStyleValue;

        public OGRStyleParamId[] asStyleBrush = new OGRStyleParamId[]{
                new OGRStyleParamId (0, "fc", 
                        0,
                        OGRSType.OGRSTypeString),
                new OGRStyleParamId (1, "bc", 
                        0,
                        OGRSType.OGRSTypeString),
                new OGRStyleParamId (2, "id", 
                    0,
                    OGRSType.OGRSTypeString),
                new OGRStyleParamId (3, "a", 
                    1,
                        OGRSType.OGRSTypeDouble),
                new OGRStyleParamId (4, "s", 
                    1,
                        OGRSType.OGRSTypeDouble),
                new OGRStyleParamId (5, "dx", 
                    1,
                    OGRSType.OGRSTypeDouble),
                new OGRStyleParamId (6, "dy", 
                    1,
                    OGRSType.OGRSTypeDouble),
                new OGRStyleParamId (7, "l", 
                    0,
                    OGRSType.OGRSTypeInteger)
        };

        public OGRStyleBrush() : base(OGRSTClassId.OGRSTCBrush) 
        {
            // ConvertAll turns eight null slots into eight distinct objects, so Parse can fill
            // each slot without a null check.
            m_pasStyleValue = System.Array.ConvertAll(new OGRStyleValue[8], v => new OGRStyleValue());
        }

        public override int Parse()
        {
            // The count 8 must match the length of both arrays, so adding a parameter means
            // changing all three.
            return Parse(asStyleBrush, m_pasStyleValue, 8);
        }

        public string ForeColor(ref int bDefault)
        {
            return GetParamStr(OGRSTBrushParam.OGRSTBrushFColor, ref bDefault);
        }

        public string BackColor(ref int bDefault)
        {
            return GetParamStr(OGRSTBrushParam.OGRSTBrushBColor, ref bDefault);
        }

        public string Id(ref int bDefault)
        {
            return GetParamStr(OGRSTBrushParam.OGRSTBrushId, ref bDefault);
        }

        public string GetParamStr(OGRSTBrushParam eParam, ref int bValueIsNull)
        {
            // The enum value, cast to an int, picks both the descriptor and the value at that
            // position.
            return GetParamStr(asStyleBrush[(int)eParam],
                m_pasStyleValue[(int)eParam],
                ref bValueIsNull);
        }
    }
}
