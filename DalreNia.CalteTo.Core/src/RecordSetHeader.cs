using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The 8 bytes after a data page's header: the root mark (uint), the page level (ushort) and
    /// two bytes of padding. Level 1 marks a leaf page.
    /// </summary>
    internal struct RecordSetHeader
    {
        public uint root;
        public ushort level;

        public bool Read(BinaryReader r)
        {
            root = r.ReadUInt32();
            level = r.ReadUInt16();
            r.ReadUInt16();
            return true;
        }

        public bool Write(BinaryWriter w)
        {
            w.Write(root);
            w.Write(level);
            w.Write((ushort)0);
            return true;
        }
    }
}
