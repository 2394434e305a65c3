/*
 * Defines the vector style for the base style tool. A table pairs each parameter id with a short
 * key and value type, and one value slot per parameter is created up front for Parse to fill.
 */
namespace DalreNia.CalteTo.Core
{
    internal class OGRStyleVector : OGRStyleTool
    {
        OGRStyleValue[] m_pasStyleValue;

        /// <summary>
        /// Each entry holds an id, a key, a zero and a type; Parse receives this table with
        /// OGRSTVectorMax as the count.
        /// </summary>
        public OGRStyleParamId[] asStyleVector = new OGRStyleParamId[]
            {
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTVectorId,			"id",		0,	OGRSType.OGRSTypeString),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTNodeColor,	"nc",		0,	OGRSType.OGRSTypeInteger),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTNodeSize,	"sp",		0,	OGRSType.OGRSTypeInteger),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTNodeSymbol,"ns",		0,	OGRSType.OGRSTypeInteger),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTLineColor,	"m",		0,	OGRSType.OGRSTypeInteger),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTLabel,			"c",		0,	OGRSType.OGRSTypeInteger),
                new OGRStyleParamId(	OGRStyleVectorParam.OGRSTLineWidth,	"l",		0,	OGRSType.OGRSTypeInteger)
            };

        public OGRStyleVector() : base(OGRSTClassId.OGRSTCVector)
        {
            // ConvertAll replaces every null entry of the new array with its own OGRStyleValue, so
            // each slot is a separate non-null object.
            m_pasStyleValue = System.Array.ConvertAll(new OGRStyleValue[(int)OGRStyleVectorParam.OGRSTVectorMax], v => new OGRStyleValue());
        }

        public override int Parse()
        {
            return Parse(asStyleVector, m_pasStyleValue, (int)OGRStyleVectorParam.OGRSTVectorMax);
        }
    }
}
