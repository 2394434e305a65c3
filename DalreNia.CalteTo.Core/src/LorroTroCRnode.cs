/*
 * Carries one node's sub-file index, subdivision index and type byte, which are set only by the
 * constructor, plus a list of entries that starts empty and can be replaced.
 */
using System;

using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroCRnode
    {
        public int SubFileIndex { get; private set; }
        public int SubdivisionIndex { get; private set; }
        public byte Type { get; private set; }
        public List<LorroTroREntry> HomeEntrys { get; set; }
        public LorroTroCRnode(byte type, int subFileIndex, int subdivisionIndex)
        {
            this.SubFileIndex = subFileIndex;
            this.SubdivisionIndex = subdivisionIndex;
            this.HomeEntrys = new List<LorroTroREntry>();
            this.Type = type;
        }
    }
}
