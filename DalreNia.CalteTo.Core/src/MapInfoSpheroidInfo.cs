/*
 * Holds one spheroid record: an integer id, a name, the value dfA and the inverse flattening. The
 * four-argument constructor copies each argument into the public field of the same name.
 */
#region USING


#endregion

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// 椭球体信息类
    /// </summary>
    internal class MapInfoSpheroidInfo
    {
        /// <summary>
        /// MapInfo拥有的椭球体ID
        /// </summary>
        public int nMapInfoId;
        /// <summary>
        /// 名字
        /// </summary>
        public string pszMapinfoName;
        /// <summary>
        /// A
        /// </summary>
        public double dfA;
        public double dfInvFlattening;

        /// <summary>
        /// Leaves the id and both doubles at zero and the name null, so a caller must assign each
        /// field before the record is read.
        /// </summary>
        public MapInfoSpheroidInfo() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapInfoSpheroidInfo(int nMapInfoId, string pszMapinfoName, double dfA,
                                   double dfInvFlattening)
        {
            this.nMapInfoId = nMapInfoId;
            this.pszMapinfoName = pszMapinfoName;
            this.dfA = dfA;
            this.dfInvFlattening = dfInvFlattening;
        }
    }
}
