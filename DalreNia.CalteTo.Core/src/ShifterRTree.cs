/*
 * Splits a built R-tree into sub-files. Shift picks one tree level using a per-node subdivision
 * limit, and each node at that level becomes one sub-file. That sub-file's leaf nodes are gathered
 * depth-first and turned into ShifterRTreeSubdivision items. SubFiles, SubFilesLBLDatas and
 * WholeBoxs are filled in step, so index n in each list describes the same sub-file, and each
 * Shift call replaces all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    class ShifterRTree
    {
        /// <summary>
        /// Divides 65536 to give the largest SubdivisionCount a node may have at the chosen level;
        /// for example 16 gives a limit of 4096.
        /// </summary>
        private int treParameter;
        private int subdivisionCount;
        private byte accuracy;
        private List<List<ShifterRTreeSubdivision>> subFiles;
        private List<List<string>> subFilesLblDatas;
        private List<RectangleShape> wholeBoxs;

        /// <summary>
        /// Reset and recounted for each sub-file, so after Shift it holds the leaf count of the
        /// last node processed.
        /// </summary>
        public int SubdivisionCount
        {
            get { return subdivisionCount; }
            private set { subdivisionCount = value; }
        }

        /// <summary>
        /// the presision of sub-file
        /// </summary>
        public byte Accuracy
        {
            get { return accuracy; }
            private set { accuracy = value; }
        }

        public List<List<ShifterRTreeSubdivision>> SubFiles
        {
            get { return subFiles; }
            private set { subFiles = value; }
        }
        public List<List<string>> SubFilesLBLDatas
        {
            get { return subFilesLblDatas; }
            private set { subFilesLblDatas = value; }
        }
        public List<RectangleShape> WholeBoxs
        {
            get { return wholeBoxs; }
            private set { wholeBoxs = value; }
        }

        public ShifterRTree(int treParameter)
        {
            this.treParameter = treParameter;
        }

        public void Shift(CreaterRTree RTree,int accuracy)
        {
            SubFiles = new List<List<ShifterRTreeSubdivision>>();

            SubFilesLBLDatas = new List<List<string>>();
            WholeBoxs = new List<RectangleShape>();
            // Because i is decremented first, the walk starts at level Depth - 1 and moves up. It
            // stops at the first level where no node's SubdivisionCount exceeds 65536 /
            // treParameter, and i keeps that level.
            int i = RTree.Depth;
            while (true)
            {
                i--;
                int j = 0;
                for (; j < RTree.IndexOfNodeInDifferentDepth[i].Count; j++)
                {
                    if (RTree.RTree[RTree.IndexOfNodeInDifferentDepth[i][j]].SubdivisionCount > 65536 / treParameter)
                    {
                        break;
                    }
                }

                if (j == RTree.IndexOfNodeInDifferentDepth[i].Count)
                {
                    break;
                }
            }

            // Each node at level i yields one sub-file, in the order the nodes appear in
            // RTree.RTree.
            foreach (CreaterRNode rNode in RTree.RTree)
            {
                if (rNode.Depth == i)
                {
                    ShiftSingleFileSubdivisions(rNode, accuracy, RTree);
                }
            }
        }

        private void ShiftSingleFileSubdivisions(CreaterRNode rNode, int accuracy, CreaterRTree RTree)
        {
            WholeBoxs.Add(rNode.GetNodeBox());
            List<ShifterRTreeSubdivision> edge = new List<ShifterRTreeSubdivision>();
            List<CreaterRNode> list = new List<CreaterRNode>();

            // Cast to byte, so only accuracy values from 0 to 255 keep their value.
            Accuracy = (byte)accuracy;
            SubdivisionCount = 0;

            // Counts leaves starting at 1. The check below runs before the increment and throws at
            // 65535, so a sub-file holds at most 65534 leaves.
            ushort num2 = 1;

            if (rNode.Type == NodeType.Leaf)
            {
                list.Add(rNode);
            }
            else
            {
                TraveFromRtree(rNode, list,RTree);
            }

            // One label list for the whole sub-file, passed to every subdivision's Shift.
            List<string> labelFile = new List<string>();

            foreach (CreaterRNode rNode2 in list)
            {
                if (num2 == ushort.MaxValue)
                {
                    throw new Exception("The number of subdivisions is larger than 65535!");
                }
                num2 += 1;

                // Appends this leaf's entries that have no Child, found depth-first, to its
                // AllLeafREntrys before the subdivision is built from it.
                TraveFromRtree(rNode2, rNode2.AllLeafREntrys);
                
                ShifterRTreeSubdivision item = new ShifterRTreeSubdivision((byte)accuracy);
                item.Shift(rNode2, rNode2.Shpbox, labelFile, true);

                edge.Add(item);

                SubdivisionCount++;
            }

            SubFiles.Add(edge);

            SubFilesLBLDatas.Add(labelFile);
        }

        /// <summary>
        /// Walks depth-first in HomeREntrys order, resolves each ChildIndex through the tree's node
        /// list, and appends the leaf nodes it reaches.
        /// </summary>
        private void TraveFromRtree(CreaterRNode rNode,List<CreaterRNode> list,CreaterRTree rRtee)
        {
            foreach (CreaterREntry entry in rNode.HomeREntrys)
            {
                if (rRtee.RTree[entry.ChildIndex].Type == NodeType.Leaf)
                {
                    list.Add(rRtee.RTree[entry.ChildIndex]);
                }
                else
                {
                    TraveFromRtree(rRtee.RTree[entry.ChildIndex], list,rRtee);
                }
            }
        }

        /// <summary>
        /// Follows Child references instead of indexes and collects the entries themselves; an
        /// entry whose Child is null counts as a leaf entry.
        /// </summary>
        private void TraveFromRtree(CreaterRNode rNode, List<CreaterREntry> list)
        {
            foreach (CreaterREntry entry in rNode.HomeREntrys)
            {
                if (entry.Child == null)
                {
                    list.Add(entry);
                }
                else
                {
                    TraveFromRtree(entry.Child,list);
                }
            }
        }
    }
}
