using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An inner page: its records are entries naming a child page and its bounding rectangle.
    /// </summary>
    [Serializable]
    internal class ChildPage : RecordPage
    {
        public ChildPage(RtreeFile rtFile, uint pageNo, Gist_Ext_Id extId)
            : base(rtFile, pageNo, extId)
        {
        }

        public ChildPage(RtreeFile rtFile, Gist_Ext_Id extId)
            : base(rtFile, extId)
        {
        }

        protected override Record CreateRecord()
        {
            return new Entry();
        }
    }
}
