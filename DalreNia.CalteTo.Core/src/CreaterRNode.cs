/*
 * Builds one node of an R-tree held as a flat List<CreaterRNode>, where nodes and entries refer to
 * each other by list index and slot rather than by reference. Add appends an entry and recomputes
 * the node's bounding box and SubdivisionCount, while CanAdd tests the same box with a candidate
 * included against a square size limit set in the constructor. When a node must be divided,
 * SplitNode shares its entries between itself and the node last appended to the list. PeekSeed
 * picks two seed entries, PickNext chooses which entry to place next, and SetInNode tells each
 * placed entry its node and slot. The entrySeed fields are working state shared by these three
 * methods.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class CreaterRNode
    {
        /// <summary>
        /// Bit count that scales the leaf size limit together with extentWidthLimitation; Copy
        /// passes it on unchanged.
        /// </summary>
        private int accuracy;

        /// <summary>
        /// min drives the forced assignment in SplitNode; max is only stored and carried into
        /// copies.
        /// </summary>
        private int max;
        private int min;
        /// <summary>
        /// Size limit for the node box, read by CanAdd and Check.
        /// </summary>
        private double maxWidth;
        private double maxHeight;
        /// <summary>
        /// Extent of the current box, refreshed by Add and GetNodeBox and read by Check.
        /// </summary>
        private double width;
        private double height;

        /// <summary>
        /// PeekSeed sets these, SplitNode then replaces them with wrappers of each half's box, and
        /// PickNext reads them.
        /// </summary>
        CreaterREntry entrySeed1;
        CreaterREntry entrySeed2;

        private double extentWidthLimitation;

        private NodeType type;
        private RectangleShape shpbox;
        /// <summary>
        /// Parent entry's position, as the parent node's list index and the slot in its
        /// HomeREntrys; meaningful only after SetParent sets HasParent.
        /// </summary>
        private int parentNodeIndex;
        private int parentEntryIndex;
        private bool hasParent;
        /// <summary>
        /// This node's position in the RTree list; SetIndex changes it and re-registers the
        /// entries.
        /// </summary>
        private int index;
        private List<CreaterREntry> homeREntrys;
        private List<CreaterREntry> allLeafREntrys;
        private int depth;
        private int subdivisionCount;

        public NodeType Type
        {
            get { return type; }
            private set { type = value; }
        }
        public RectangleShape Shpbox
        {
            get { return shpbox; }
            set { shpbox = value; }
        }
        public int ParentNodeIndex
        {
            get { return parentNodeIndex; }
            private set { parentNodeIndex = value; }
        }
        public int ParentEntryIndex
        {
            get { return parentEntryIndex; }
            private set { parentEntryIndex = value; }
        }
        public bool HasParent
        {
            get { return hasParent; }
            private set { hasParent = value; }
        }
        public int Index
        {
            get { return index; }
            private set { index = value; }
        }
        public List<CreaterREntry> HomeREntrys
        {
            get { return homeREntrys; }
            private set { homeREntrys = value; }
        }
        public List<CreaterREntry> AllLeafREntrys
        {
            get { return allLeafREntrys; }
            set { allLeafREntrys = value; }
        }
        public int Depth
        {
            get { return depth; }
            private set { depth = value; }
        }

        public int SubdivisionCount
        { get { return subdivisionCount; } set { subdivisionCount = value; } }
        public CreaterRNode
        (
            NodeType nType,
            int nMax,
            int nMin,
            int depth,
            double extentWidthLimitation,
            int accuracy
        )
        {
            this.Depth = depth;
            this.min = nMin;
            this.max = nMax;
            this.extentWidthLimitation = extentWidthLimitation;
            this.accuracy = accuracy;

            // Leaf example: extent 1.0 and accuracy 24 give 65536 * 1.0 / 16777216 = 0.00390625;
            // index nodes use the extent directly.
            if (nType == NodeType.Leaf)
            {
                maxWidth = 65536 * extentWidthLimitation / (1 << accuracy);
                //65536 mean Image max length(width or height)
            }
            else
            {
                maxWidth = extentWidthLimitation;
            }
            // Nodes are limited to a square, so the height limit is the width limit.
            maxHeight = maxWidth;

            Type = nType;
            HasParent = false;
            HomeREntrys = new List<CreaterREntry>();
            AllLeafREntrys = new List<CreaterREntry>();
            Shpbox = new RectangleShape();
            SubdivisionCount = 1;
        }
        /// <summary>
        /// Rebuilds the box from all entries rather than growing it step by step; Y grows upward,
        /// so the top edge comes from UpperLeftPoint.Y and the bottom edge from LowerRightPoint.Y.
        /// </summary>
        public void Add(CreaterREntry value)
        {
            double maxX = double.MinValue;
            double minX = double.MaxValue;
            double maxY = double.MinValue;
            double minY = double.MaxValue;

            HomeREntrys.Add(value);
            foreach (CreaterREntry tempEntry in HomeREntrys)
            {
                maxX = maxX > tempEntry.EntrySaver.EntryBox.LowerRightPoint.X ? maxX : tempEntry.EntrySaver.EntryBox.LowerRightPoint.X;
                minX = minX > tempEntry.EntrySaver.EntryBox.UpperLeftPoint.X ? tempEntry.EntrySaver.EntryBox.UpperLeftPoint.X : minX;
                maxY = maxY > tempEntry.EntrySaver.EntryBox.UpperLeftPoint.Y ? maxY : tempEntry.EntrySaver.EntryBox.UpperLeftPoint.Y;
                minY = minY > tempEntry.EntrySaver.EntryBox.LowerRightPoint.Y ? tempEntry.EntrySaver.EntryBox.LowerRightPoint.Y : minY;
            }
            width = maxX - minX;
            height = maxY - minY;
            // Upper-left corner (minX, maxY) first, then lower-right (maxX, minY).
            Shpbox = new RectangleShape(minX, maxY, maxX, minY);

            // Reset and re-summed on every Add: one for this node plus each entry Child's count.
            // Two children with counts 3 and 1 give 5. A child's later change shows only after the
            // next Add here.
            SubdivisionCount = 1;
            for (int i = 0; i < HomeREntrys.Count; i++)
            {
                if (HomeREntrys[i].Child != null)
                {
                    SubdivisionCount += HomeREntrys[i].Child.SubdivisionCount;
                }
            }
        }
        /// <summary>
        /// Works on a copy of the entry list, so the node is unchanged. The limits are strict, so a
        /// box exactly maxWidth wide is refused.
        /// </summary>
        public bool CanAdd(CreaterREntry value)
        {
            double tempWidth;
            double tempHeight;

            List<CreaterREntry> tempHomeREntrys = new List<CreaterREntry>();
            tempHomeREntrys.AddRange(HomeREntrys);

            double maxX = double.MinValue;
            double minX = double.MaxValue;
            double maxY = double.MinValue;
            double minY = double.MaxValue;

            tempHomeREntrys.Add(value);

            foreach (CreaterREntry tempEntry in tempHomeREntrys)
            {
                maxX = maxX > tempEntry.EntrySaver.EntryBox.LowerRightPoint.X ? maxX : tempEntry.EntrySaver.EntryBox.LowerRightPoint.X;
                minX = minX > tempEntry.EntrySaver.EntryBox.UpperLeftPoint.X ? tempEntry.EntrySaver.EntryBox.UpperLeftPoint.X : minX;
                maxY = maxY > tempEntry.EntrySaver.EntryBox.UpperLeftPoint.Y ? maxY : tempEntry.EntrySaver.EntryBox.UpperLeftPoint.Y;
                minY = minY > tempEntry.EntrySaver.EntryBox.LowerRightPoint.Y ? tempEntry.EntrySaver.EntryBox.LowerRightPoint.Y : minY;
            }
            tempWidth = maxX - minX;
            tempHeight = maxY - minY;
            if (tempHeight < maxHeight && tempWidth < maxWidth)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// The copy gets its own list holding the same entry objects. Shpbox and AllLeafREntrys
        /// come fresh from the constructor, and the size limit is recomputed from the same
        /// arguments.
        /// </summary>
        public CreaterRNode Copy()
        {
            CreaterRNode tempNode = new CreaterRNode(this.Type, max, min, Depth, extentWidthLimitation, accuracy);
            tempNode.HasParent = HasParent;
            tempNode.ParentNodeIndex = ParentNodeIndex;
            tempNode.ParentEntryIndex = ParentEntryIndex;
            tempNode.Index = Index;
            tempNode.HomeREntrys = new List<CreaterREntry>(HomeREntrys);
            tempNode.SubdivisionCount = SubdivisionCount;
            return tempNode;
        }
        /// <summary>
        /// Precondition: the sibling that takes the second group must already be the last element
        /// of RTree, since every placement there uses RTree.Count - 1. DesEntry may be null when
        /// only the existing entries are redistributed.
        /// </summary>
        public void SplitNode
        (
            CreaterREntry DesEntry,
            ref List<CreaterRNode> RTree,
            bool isLeaf
        )
        {
            List<CreaterREntry> tempAllEntrys = new List<CreaterREntry>(HomeREntrys);
            // The node is emptied and rebuilt from the pooled entries.
            HomeREntrys.Clear();
            if (DesEntry != null)
            {
                tempAllEntrys.Add(DesEntry);
            }

            this.PeekSeed(tempAllEntrys, isLeaf);

            tempAllEntrys.Remove(entrySeed1);
            tempAllEntrys.Remove(entrySeed2);

            this.Add(entrySeed1);
            // After each Add, the new last entry is given its node index and slot so that links
            // back into the tree stay consistent.
            this.HomeREntrys[this.HomeREntrys.Count - 1].SetInNode(this.Index, this.HomeREntrys.Count - 1, ref RTree);

            RTree[RTree.Count - 1].Add(entrySeed2);
            RTree[RTree.Count - 1].HomeREntrys[RTree[RTree.Count - 1].HomeREntrys.Count - 1].SetInNode(RTree.Count - 1, RTree[RTree.Count - 1].HomeREntrys.Count - 1, ref RTree);

            while (tempAllEntrys.Count > 0)
            {
                CreaterREntry tempEntry;
                CreaterREntry oneEntry;
                // If giving all remaining entries to one side is exactly what brings it to min,
                // they all go there. For example, with min 4, this node holding 2 and 2 entries
                // left gives 4.
                if (this.HomeREntrys.Count + tempAllEntrys.Count == min)
                {
                    foreach (CreaterREntry temp in tempAllEntrys)
                    {
                        tempEntry = temp;
                        this.Add(tempEntry);
                        this.HomeREntrys[this.HomeREntrys.Count - 1].SetInNode(this.Index, this.HomeREntrys.Count - 1, ref RTree);
                    }
                    tempAllEntrys.Clear();
                    break;
                }
                else if (RTree[RTree.Count - 1].HomeREntrys.Count + tempAllEntrys.Count == min)
                {
                    foreach (CreaterREntry temp in tempAllEntrys)
                    {
                        tempEntry = temp;
                        RTree[RTree.Count - 1].Add(tempEntry);
                        RTree[RTree.Count - 1].HomeREntrys[RTree[RTree.Count - 1].HomeREntrys.Count - 1].SetInNode(RTree.Count - 1, RTree[RTree.Count - 1].HomeREntrys.Count - 1, ref RTree);
                    }
                    tempAllEntrys.Clear();
                    break;
                }

                // The seeds become entries wrapping each half's current box, so enlargement is
                // measured against the whole group. GetNodeBox also refreshes Shpbox, width and
                // height.
                entrySeed1 = new CreaterREntry(this.GetNodeBox());
                entrySeed2 = new CreaterREntry(RTree[RTree.Count - 1].GetNodeBox());
                oneEntry = PickNext(tempAllEntrys, isLeaf);
                tempAllEntrys.Remove(oneEntry);
                // The entry goes to the half that needs less enlargement; ties stay with this
                // node.
                if (entrySeed1.CaclEnlgmt(oneEntry, isLeaf)
                    > entrySeed2.CaclEnlgmt(oneEntry, isLeaf))
                {
                    RTree[RTree.Count - 1].Add(oneEntry);
                    RTree[RTree.Count - 1].HomeREntrys[RTree[RTree.Count - 1].HomeREntrys.Count - 1].SetInNode(RTree.Count - 1, RTree[RTree.Count - 1].HomeREntrys.Count - 1, ref RTree);
                }
                else
                {
                    this.Add(oneEntry);
                    this.HomeREntrys[this.HomeREntrys.Count - 1].SetInNode(this.Index, this.HomeREntrys.Count - 1, ref RTree);
                }
            }
            // Only leaves are checked, and Check throws if either half is wider or taller than
            // maxWidth.
            if (this.Type == NodeType.Leaf)
            {
                this.Check();
                RTree[RTree.Count - 1].Check();
            }
        }
        /// <summary>
        /// Returns the entry that DesEntry enlarges least, the first one on ties. With no entries
        /// IndexLeast stays -1 and the list access throws.
        /// </summary>
        public CreaterREntry GetEnLargeLeast(CreaterREntry DesEntry, bool isLeaf)
        {
            int IndexLeast = -1;
            double DesEnlgmt = double.MaxValue;
            for (int i = 0; i < HomeREntrys.Count; i++)
            {
                double tempEnlgmt = DesEntry.CaclEnlgmt(HomeREntrys[i], isLeaf);
                if (tempEnlgmt < DesEnlgmt)
                {
                    IndexLeast = i;
                    DesEnlgmt = tempEnlgmt;
                }
            }
            return HomeREntrys[IndexLeast];
        }
        /// <summary>
        /// Same box as Add, but also stored in Shpbox, width and height. With no entries the box is
        /// left inverted, from MaxValue to MinValue.
        /// </summary>
        public RectangleShape GetNodeBox()
        {
            double maxX = double.MinValue;
            double minX = double.MaxValue;
            double maxY = double.MinValue;
            double minY = double.MaxValue;
            for (int i = 0; i < HomeREntrys.Count; i++)
            {
                maxX = HomeREntrys[i].EntrySaver.EntryBox.LowerRightPoint.X > maxX ? HomeREntrys[i].EntrySaver.EntryBox.LowerRightPoint.X : maxX;
                minX = HomeREntrys[i].EntrySaver.EntryBox.UpperLeftPoint.X < minX ? HomeREntrys[i].EntrySaver.EntryBox.UpperLeftPoint.X : minX;
                maxY = HomeREntrys[i].EntrySaver.EntryBox.UpperLeftPoint.Y > maxY ? HomeREntrys[i].EntrySaver.EntryBox.UpperLeftPoint.Y : maxY;
                minY = HomeREntrys[i].EntrySaver.EntryBox.LowerRightPoint.Y < minY ? HomeREntrys[i].EntrySaver.EntryBox.LowerRightPoint.Y : minY;
            }
            Shpbox = new RectangleShape(minX, maxY, maxX, minY);
            width = maxX - minX;
            height = maxY - minY;
            return new RectangleShape(minX, maxY, maxX, minY);
        }
        public void SetParent(int NodeIndex, int EntryIndex)
        {
            HasParent = true;
            ParentNodeIndex = NodeIndex;
            ParentEntryIndex = EntryIndex;
        }
        /// <summary>
        /// Every entry is re-registered with the new node index and its slot, so the entries follow
        /// the node when it moves in the list.
        /// </summary>
        public void SetIndex(int index, ref List<CreaterRNode> RTree)
        {
            Index = index;

            for (int i = 0; i < HomeREntrys.Count; i++)
            {
                HomeREntrys[i].SetInNode(Index, i, ref RTree);
            }
        }
        /// <summary>
        /// Height is compared with maxWidth, which equals maxHeight.
        /// </summary>
        private void Check()
        {
            if (width > maxWidth ||
                height > maxWidth)
            {
                throw new System.Exception("The Node is out of range");
            }
        }
        /// <summary>
        /// Tries every pair, n(n-1)/2 calls, and keeps the pair with the largest enlargement. The
        /// strict comparison keeps the first such pair, and starting at -1 lets a zero-enlargement
        /// pair be chosen. With fewer than two entries the seed fields keep their earlier values.
        /// </summary>
        private void PeekSeed(List<CreaterREntry> TempAllEntrys, bool isLeaf)
        {
            #region
            double SeedGroupEnlgmt = -1;
            for (int index1 = 0; index1 < TempAllEntrys.Count - 1; index1++)
            {
                for (int index2 = index1 + 1; index2 < TempAllEntrys.Count; index2++)
                {
                    double tempEnlgmt = TempAllEntrys[index1].CaclEnlgmt(TempAllEntrys[index2], isLeaf);
                    if (tempEnlgmt > SeedGroupEnlgmt)
                    {
                        entrySeed1 = TempAllEntrys[index1];
                        entrySeed2 = TempAllEntrys[index2];
                        SeedGroupEnlgmt = tempEnlgmt;
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Keys each entry by the gap between the two groups' enlargements and returns the entry
        /// with the largest gap; enlargements 5 and 2 give key 3. Equal keys overwrite each other,
        /// so the later entry wins a tie. The list must not be empty.
        /// </summary>
        private CreaterREntry PickNext(List<CreaterREntry> SelectEntrys, bool isLeaf)
        {
            #region
            SortedList<double, CreaterREntry> BestWay = new SortedList<double, CreaterREntry>();
            foreach (CreaterREntry tempEntry in SelectEntrys)
            {
                double key = System.Math.Abs(entrySeed1.CaclEnlgmt(tempEntry, isLeaf) - entrySeed2.CaclEnlgmt(tempEntry, isLeaf));
                if (BestWay.ContainsKey(key).Equals(false))
                {
                    BestWay.Add(key, tempEntry);
                }
                else
                {
                    BestWay[key] = tempEntry;
                }
            }
            return BestWay.Values[BestWay.Keys.Count - 1];
            #endregion
        }
    }
}
