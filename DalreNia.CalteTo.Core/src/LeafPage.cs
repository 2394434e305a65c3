using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A level 1 page, holding point or rectangle records by the index's extension.
    /// </summary>
    [Serializable]
    internal class LeafPage : RecordPage
    {
        public LeafPage(RtreeFile rtFile, uint pageNo, Gist_Ext_Id extId)
            : base(rtFile, pageNo, extId)
        {
        }

        public LeafPage(RtreeFile rtFile, Gist_Ext_Id extId)
            : base(rtFile, extId)
        {
        }

        protected override Record CreateRecord()
        {
            return Record.CreateByType(extensionId);
        }
    }
}
