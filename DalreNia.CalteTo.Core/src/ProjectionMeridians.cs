/*
 * Stores only the definition string it is given. The id argument is accepted but not kept.
 */
#region using...
#endregion
namespace DalreNia.CalteTo.Core
{
    #region class Meridians
    /// <summary>
    /// 投影类
    /// </summary>
    internal class ProjectionMeridians
    {
        internal string defn;
        internal ProjectionMeridians(string id, string defn)
        {
            this.defn = defn;
        }
    }
    #endregion
}
