/*
 * Holds the parameters of a symbol style as a fixed descriptor table, asStyleSymbol, and a
 * parallel array of stored values, both indexed by the OGRSTSymbolParam value. Parse hands both
 * arrays and the parameter count to the base class. The typed getters read one slot by passing the
 * matching descriptor and value to the base lookups.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Symbol anchor class.Available parameters :id,a,c,s,dx,dy,ds,dp,di,l,f
    /// </summary>
    internal class OGRStyleSymbol : OGRStyleTool
    {
        /// <summary>
        /// Holds one value per parameter, OGRSTSymbolMaxParam entries in all, at the same index as
        /// its descriptor in asStyleSymbol.
        /// </summary>
        private OGRStyleValue[] m_pasStyleValue;

        public override int Parse()
        {
            // Passes this instance's own descriptor table and value array, so each symbol object
            // parses into its own values.
            return Parse(this.asStyleSymbol, this.m_pasStyleValue, (int)OGRSTSymbolParam.OGRSTSymbolMaxParam);
        }
        /// <summary>
        /// Entry i must describe the parameter whose enum value is i, because the getters index
        /// this table and m_pasStyleValue with the same cast. The first field of each entry repeats
        /// that index, from 0 for id to 10 for f.
        /// </summary>
        public OGRStyleParamId[] asStyleSymbol = new OGRStyleParamId[]
                                                 {
                                                    new OGRStyleParamId(0,"id",0,OGRSType.OGRSTypeString),
                                                    new OGRStyleParamId(1,"a",0,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(2,"c",0,OGRSType.OGRSTypeString),
                                                    new OGRStyleParamId(3,"s",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(4,"dx",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(5,"dy",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(6,"ds",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(7,"dp",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(8,"di",1,OGRSType.OGRSTypeDouble),
                                                    new OGRStyleParamId(9,"l",0,OGRSType.OGRSTypeInteger),
                                                    new OGRStyleParamId(10,"f",0,OGRSType.OGRSTypeString)
                                                 };

        /// <summary>
        /// 构造函数
        /// </summary>
        public OGRStyleSymbol()
            : base(OGRSTClassId.OGRSTCSymbol)
        {
            // ConvertAll ignores the array's default elements and puts a separate new
            // OGRStyleValue in every slot, so no two parameters share a value object.
            this.m_pasStyleValue = System.Array.ConvertAll(new OGRStyleValue[(int)OGRSTSymbolParam.OGRSTSymbolMaxParam], v => new OGRStyleValue());
        }

        /// <summary>
        /// Return value for Id SYMBOL parameter
        /// </summary>
        /// <param name="bDefault">参数是否默认</param>
        public string Id(ref int bDefault)
        {
            // Id, Color and Size are shortcuts that pass bDefault straight through as the null
            // flag of the general getter.
            return this.GetParamStr(OGRSTSymbolParam.OGRSTSymbolId, ref bDefault);
        }

        /// <summary>
        /// 返回颜色的参数
        /// </summary>
        /// <param name="bDefault">参数是否默认</param>
        public string Color(ref int bDefault)
        {
            return this.GetParamStr(OGRSTSymbolParam.OGRSTSymbolColor, ref bDefault);
        }

        /// <summary>
        /// 返回符号大小的参数
        /// </summary>
        /// <param name="bDefault">参数是否默认</param>
        public double Size(ref int bDefault)
        {
            return this.GetParamDbl(OGRSTSymbolParam.OGRSTSymbolSize, ref bDefault);
        }

        /// <summary>
        /// Return one of the Symbol parameters as the given type
        /// </summary>
        /// <param name="bValueIsNull">参数是否为空值</param>
        public string GetParamStr(OGRSTSymbolParam eParam, ref int bValueIsNull)
        {
            // An eParam outside the table's range throws IndexOutOfRangeException here rather than
            // returning a default.
            return this.GetParamStr(asStyleSymbol[(int)eParam], m_pasStyleValue[(int)eParam], ref bValueIsNull);
        }

        /// <summary>
        /// Return one of the Symbol parameters as the given type
        /// </summary>
        /// <param name="bValueIsNull">参数是否为空值</param>
        public double GetParamDbl(OGRSTSymbolParam eParam, ref int bValueIsNull)
        {
            // Reads the same slot as GetParamStr but through the base's double lookup, which is
            // the path Size uses.
            return this.GetParamDbl(asStyleSymbol[(int)eParam], m_pasStyleValue[(int)eParam], ref bValueIsNull);
        }
    }
}
