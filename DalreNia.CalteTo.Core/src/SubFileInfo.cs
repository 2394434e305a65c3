/*
 * Holds a sub-file's name and its TRE, RGN and label integer offsets.
 */
namespace DalreNia.CalteTo.Core
{
    internal class SubFileInfo
    {
        #region Attributes
        public string SubFileName { get; set; }
        public int TREOffset { get; set; }
        public int RGNOffset { get; set; }
        public int LabelOffset { get; set; }
        #endregion
    }
}
