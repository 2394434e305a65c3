using System.Collections.Generic;
using System.Linq;
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A R-Tree Struct
    /// </summary>
    internal class CreaterRTree
    {
        /// <summary>
        /// Builds an R-tree whose root always sits at index 0 and whose nodes live in one flat list
        /// referenced by index.
        /// </summary>
        private double extentWidthLimitation;
        private int accuracy;

        /// <summary>
        /// the max child in the non-leaf node
        /// </summary>
        public int Max { get; private set; }
        /// <summary>
        /// The miniual child in the none-leaf node
        /// </summary>
        private int min;

        /// <summary>
        /// The depth of the R-tree
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// The rtree struct
        /// </summary>
        public List<CreaterRNode> RTree;

        /// <summary>
        /// The max entry number in each leaf node
        /// </summary>
        public int MaxLeaves { get; set; }


        /// <summary>
        /// The dictionary that preserve the index of the nodes in the different depth
        /// </summary>
        public Dictionary<int, List<int>> IndexOfNodeInDifferentDepth { get; private set; }

        /// <summary>
        /// The constructor of the R-Tree
        /// </summary>
        /// <param name="nMax">The max interanl node</param>
        /// <param name="nMin">the min </param>
        public CreaterRTree(int nMax, int nMin,int accuray,double extentWidthLimitation)
        {
            Max = nMax;
            min = nMin;
            accuracy = accuray;
            Depth = 0;
            RTree = new List<CreaterRNode>();
            MaxLeaves = nMax;
            this.extentWidthLimitation = extentWidthLimitation;
        }

        /// <summary>
        /// to set the max number based on the max subdivisions numbers of the polyGon in a mapSet
        /// </summary>
        /// <param name="max"></param>
        public void SetMax(int max)
        {
            // Max grows only when a quarter of the given count exceeds it, and it then becomes
            // half that count.
            if (max / 4 > Max)
            {
                Max = max / 2;
            }
            // Leaves are capped at 80 entries.
            this.MaxLeaves = max < 80 ? max : 80;
        }

        /// <summary>
        /// build the program
        /// </summary>
        public void EndInsert()
        {
            // Appends a top node with one entry that covers and points to the root. Every loop
            // that stops at RTree.Count - 1 relies on this node being last.
            CreaterRNode Node2 = new CreaterRNode(NodeType.Node, Max, min, Depth, extentWidthLimitation, accuracy);
            Node2.SetIndex(RTree.Count, ref RTree);
            RTree.Add(Node2);
            CreaterREntry Entry = new CreaterREntry(RTree[0].GetNodeBox());
            RTree[RTree.Count - 1].Add(Entry);
            RTree[RTree.Count - 1].HomeREntrys[0].SetChild(RTree[0]);
            RTree[RTree.Count - 1].HomeREntrys[0].SetInNode(RTree.Count - 1, 0, ref RTree);
        }

        /// <summary>
        /// Find all node's depth , from leaf node
        /// </summary>
        public void TraveFromLeaf()
        {
            // Calls EndInsert, so this must run exactly once and only after all inserts.
            this.EndInsert();
            IndexOfNodeInDifferentDepth = new Dictionary<int, List<int>>();
            for (int i = 0; i < RTree.Count - 1; i++)
            {
                if (!IndexOfNodeInDifferentDepth.ContainsKey(RTree[i].Depth))
                {
                    IndexOfNodeInDifferentDepth.Add(RTree[i].Depth, new List<int>());
                }
                IndexOfNodeInDifferentDepth[RTree[i].Depth].Add(RTree[i].Index);

                if (RTree[i].Type == NodeType.Leaf)
                {
                    // Re-links each leaf's parent entry to the current leaf object, because the
                    // nodes are copied during root splits.
                    RTree[RTree[i].ParentNodeIndex].HomeREntrys[RTree[i].ParentEntryIndex].Child = RTree[i];
                }
                // Nodes are visited in list order, but the recursion reads child counts directly,
                // so the order does not matter for non-leaf nodes.
                RTree[i].SubdivisionCount = GetSubdivisionCount(RTree[i]);

            }
        }
        /// <summary>
        /// Get the Map subdiviosn Number
        /// </summary>
        public int GetSubdivisionCount(CreaterRNode rNode)
        {
            if (rNode.Type == NodeType.Leaf)
            {
                return rNode.SubdivisionCount;
            }
            else
            {
                int Count = 0;
                foreach (CreaterREntry item in rNode.HomeREntrys)
                {
                    Count += GetSubdivisionCount(RTree[item.ChildIndex]);
                }
                return Count;
            }
        }
        /// <summary>
        /// Modify the lable , for the node have same lable , to make the lable unique
        /// </summary>
        public void ModifyLable()
        {
            int modifyNumber = 0;
            for (int i = 0; i < RTree.Count - 1; i++)
            {
                if (RTree[i].Type == NodeType.Leaf)
                {
                    // A running number across all leaf entries makes every label unique, for
                    // example "A.0" and "A.1".
                    for (int j = 0; j < RTree[i].HomeREntrys.Count; j++)
                    {
                        LorroTroREntrySaver Entry = RTree[i].HomeREntrys[j].EntrySaver;
                        Entry.Label = Entry.Label + "." + (modifyNumber).ToString();
                        modifyNumber++;
                    }
                }
            }
        }
        /// <summary>
        /// Insert in to R-tree
        /// </summary>
        /// <param name="Info">The infomaiton that you wanna insert in</param>
        public void Insert(LorroTroREntrySaver Info)
        {
            Insert(new CreaterREntry(Info));
        }
        /// <summary>
        /// Insert a  point to the R-Tree
        /// </summary>
        /// <param name="ceaterEntry">The entry you wanna to insert</param>
        public void Insert(CreaterREntry ceaterEntry)
        {
            CreaterREntry NewEntry = new CreaterREntry(ceaterEntry.EntrySaver);
            NewEntry.SubfileIndex = ceaterEntry.SubfileIndex;
            NewEntry.SubdivisionIndex = ceaterEntry.SubdivisionIndex;
            NewEntry.Child = ceaterEntry.Child;
            // Get the node that closes to the new point , get the leaf node index;
            int NodeIndex = GetLeafIndex(NewEntry);

            bool Split;
            // A leaf takes the entry only if CanAdd accepts it and it has room under MaxLeaves;
            // otherwise it splits into a new sibling appended at the end of the list.
            if (RTree[NodeIndex].CanAdd(NewEntry) && RTree[NodeIndex].HomeREntrys.Count < MaxLeaves)
            {
                RTree[NodeIndex].Add(NewEntry);
                RTree[NodeIndex].HomeREntrys[RTree[NodeIndex].HomeREntrys.Count - 1].SetInNode(NodeIndex, RTree[NodeIndex].HomeREntrys.Count - 1, ref RTree);
                Split = false;
            }
            else
            {
                // create a new leaf node as the brothe to Node.
                CreaterRNode NewNode = new CreaterRNode(NodeType.Leaf, MaxLeaves, 1, 0, extentWidthLimitation, accuracy);
                // The New leaf node added to the R-Tree as a member 
                NewNode.SetIndex(RTree.Count, ref RTree);
                //Split
                RTree.Add(NewNode);
                // Than the new node need split, so the last new node is the brother of the old node
                RTree[NodeIndex].SplitNode(NewEntry, ref RTree, true);

                Split = true;
            }
            // AdjustTree expects the new sibling to be the last node in RTree.
            Split = AdjustTree(NodeIndex, Split);


            if (Split == true)
            {
                // The root must stay at index 0, so the old root is copied to the end and slot 0
                // is replaced by a new root holding two entries.
                CreaterRNode newRoot = new CreaterRNode(NodeType.Node, this.Max, min, Depth, extentWidthLimitation, accuracy);
                this.Depth += 1;
                CreaterRNode Node0Copy = RTree[0].Copy();
                Node0Copy.SetIndex(RTree.Count, ref RTree);
                RTree.Add(Node0Copy);
                RTree[0] = newRoot;
                // Count - 2 is the split sibling and Count - 1 is the copy of the old root.
                CreaterREntry Entry1 = new CreaterREntry(RTree[RTree.Count - 2].GetNodeBox());
                CreaterREntry Entry2 = new CreaterREntry(RTree[RTree.Count - 1].GetNodeBox());
                RTree[0].Add(Entry1);
                RTree[0].HomeREntrys[0].SetChild(RTree[RTree.Count - 2]);
                RTree[0].HomeREntrys[0].SetInNode(0, 0, ref RTree);
                RTree[0].Add(Entry2);
                RTree[0].HomeREntrys[1].SetChild(RTree[RTree.Count - 1]);
                RTree[0].HomeREntrys[1].SetInNode(0, 1, ref RTree);
            }
        }

        /// <summary>
        /// to get the leaf index in this RTree that needs inserted in
        /// </summary>
        /// <param name="DesEntry">The entry that needs to insert into R-Tree</param>
        /// <returns>the leaf node index</returns>
        private int GetLeafIndex(CreaterREntry DesEntry)
        {
            if (RTree.Count == 0)
            {
                // The first insert creates the root leaf at index 0 and sets Depth to 1.
                this.Depth += 1;
                CreaterRNode Node = new CreaterRNode(NodeType.Leaf, MaxLeaves, 1, 0, extentWidthLimitation, accuracy);
                Node.SetIndex(0, ref RTree);
                RTree.Add(Node);
                return 0;
            }
            else
            {
                int NodeIndex = 0;
                while (RTree[NodeIndex].Type != NodeType.Leaf)
                {
                    // Descends by picking the child whose box grows least.
                    NodeIndex = RTree[NodeIndex].GetEnLargeLeast(DesEntry, false).ChildIndex;
                }
                return NodeIndex;
            }
        }
        /// <summary>
        /// to adjust the tree in the R-Tree
        /// </summary>
        /// <param name="OriginalNode">The Node that begin to adjust</param>
        /// <param name="DoSplit">Need to split the node or not</param>
        /// <returns>return need split or not</returns>
        private bool AdjustTree(int OriginalNode, bool DoSplit)
        {
            int Depth = 0;
            while (true)
            {
                if (RTree[OriginalNode].HasParent == false)
                {
                    return DoSplit;
                }
                int CurrEntryIndex = RTree[OriginalNode].ParentEntryIndex;
                int CurrNodeIndex = RTree[OriginalNode].ParentNodeIndex;
                // The parent's box is refreshed on every level, even when nothing split.
                RTree[CurrNodeIndex].HomeREntrys[CurrEntryIndex].EntrySaver.EntryBox
                    = RTree[OriginalNode].GetNodeBox();
                if (DoSplit == true)
                {
                    // A split always appends the new sibling last, so its index is Count - 1.
                    int Node2Index = RTree.Count - 1;
                    CreaterREntry Node2IndexEntry = new CreaterREntry(RTree[Node2Index].GetNodeBox());
                    Node2IndexEntry.SetChild(RTree[Node2Index]);

                    if (RTree[CurrNodeIndex].CanAdd(Node2IndexEntry) == true && RTree[CurrNodeIndex].HomeREntrys.Count < this.Max)
                    {
                        RTree[CurrNodeIndex].Add(Node2IndexEntry);
                        RTree[CurrNodeIndex].HomeREntrys[RTree[CurrNodeIndex].HomeREntrys.Count - 1].SetInNode(CurrNodeIndex, RTree[CurrNodeIndex].HomeREntrys.Count - 1, ref RTree);
                        DoSplit = false;
                    }
                    else
                    {
                        Depth++;
                        CreaterRNode newNode;
                        // When CanAdd rejects the entry, a new node is created holding only that
                        // entry, and the parent itself is not split.
                        if (RTree[CurrNodeIndex].CanAdd(Node2IndexEntry) == false)
                        {
                            newNode = new CreaterRNode(NodeType.Node, this.Max, min, Depth, extentWidthLimitation, accuracy);
                            newNode.SetIndex(RTree.Count, ref RTree);
                            Node2IndexEntry.SetInNode(RTree.Count, 0, ref RTree);
                            newNode.Add(Node2IndexEntry);
                            RTree.Add(newNode);
                        }
                        else
                        {
                            newNode = new CreaterRNode(NodeType.Node, Max, min, Depth, extentWidthLimitation, accuracy);
                            newNode.SetIndex(RTree.Count, ref RTree);
                            RTree.Add(newNode);
                            RTree[CurrNodeIndex].SplitNode(Node2IndexEntry, ref RTree, false);
                        }
                        DoSplit = true;
                    }
                }
                else
                {
                    DoSplit = false;
                }

                // Climbs one level and repeats until it reaches the node that has no parent.
                OriginalNode = CurrNodeIndex;
                CurrEntryIndex = RTree[OriginalNode].ParentEntryIndex;
                CurrNodeIndex = RTree[OriginalNode].ParentNodeIndex;
            }
        }
    }
}
