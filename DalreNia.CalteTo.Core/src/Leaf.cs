using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A level 1 node. Its records are the indexed features themselves, whose data value is the
    /// block of the feature id, so the searches collect data values here instead of descending.
    /// </summary>
    internal class Leaf : Node
    {
        public Leaf(LeafPage page)
            : base(page)
        {
        }

        internal override bool InsertRecord(Record rec, ref Node[] nodelist)
        {
            return InsertRecordInThisNode(rec, ref nodelist);
        }

        /// <summary>
        /// A full leaf splits into two new leaf pages; SplitNodeByType gives the first one this
        /// page's number and the second one a free page.
        /// </summary>
        internal override bool SplitNode(Record insertRec, out Node[] nodeList)
        {
            RtreeFile rtreeFile = dataPage.GetRtreeFile();
            Gist_Ext_Id gExtId = dataPage.GetFileType();
            Leaf[] nodeListIn = new Leaf[2] { new Leaf(new LeafPage(rtreeFile, gExtId)), new Leaf(new LeafPage(rtreeFile, gExtId)) };

            return SplitNodeByType(insertRec, nodeListIn, out nodeList);
        }

        /// <summary>
        /// The record to delete is known by its data value, which is unique to each added
        /// feature.
        /// </summary>
        internal override bool FindLeaf(Record rec, ref int idx, out Leaf leafToDel)
        {
            leafToDel = null;
            int recCount = GetRecordCount();
            for (int i = 0; i < recCount; i++)
            {
                if (GetRecord(i).Data == rec.Data)
                {
                    idx = i;
                    leafToDel = this;
                    return true;
                }
            }
            return false;
        }

        internal override int GetAllRecordsIDSetInThisNode(ref ArrayList al)
        {
            return AddRecordIds(al, rec => true);
        }

        internal override int GetAllRecordsIDSetInThisNode(ref ArrayList al, double resolution, int simplifyPixelBufferSize, Collection<RectangleShape> smallBoxes)
        {
            int added = 0;
            int recCount = GetRecordCount();
            for (int i = 0; i < recCount; i++)
            {
                added += AddRecordOrSmallBox(GetRecord(i), ref al, resolution, simplifyPixelBufferSize, smallBoxes);
            }
            return added;
        }

        internal override int Contains(RECTANGLE_D rt, ref ArrayList al)
        {
            return AddRecordIds(al, rec => rec.IsContains(rt));
        }

        internal override int Contained(RECTANGLE_D rt, ref ArrayList al)
        {
            return AddRecordIds(al, rec => rec.IsContained(rt));
        }

        internal override int Overlaps(RECTANGLE_D rt, ref ArrayList al)
        {
            return AddRecordIds(al, rec => rec.IsOverlaps(rt));
        }

        internal override int Overlaps(RECTANGLE_D rt, ref ArrayList al, double resolution, int simplifyPixelBufferSize, Collection<RectangleShape> smallBoxes)
        {
            int added = 0;
            int recCount = GetRecordCount();
            for (int i = 0; i < recCount; i++)
            {
                Record rec = GetRecord(i);
                if (rec.IsOverlaps(rt))
                {
                    added += AddRecordOrSmallBox(rec, ref al, resolution, simplifyPixelBufferSize, smallBoxes);
                }
            }
            return added;
        }

        /// <summary>
        /// Adds the ids of the records that pass the test; returns how many it added.
        /// </summary>
        private int AddRecordIds(ArrayList al, Func<Record, bool> test)
        {
            int added = 0;
            int recCount = GetRecordCount();
            for (int i = 0; i < recCount; i++)
            {
                Record rec = GetRecord(i);
                if (test(rec))
                {
                    al.Add((int)rec.Data);
                    added++;
                }
            }
            return added;
        }

        /// <summary>
        /// A record that would cover less than simplifyPixelBufferSize pixels both across and
        /// down at this resolution is handed back as its box, to be drawn simplified, instead of
        /// by id.
        /// </summary>
        private static int AddRecordOrSmallBox(Record rec, ref ArrayList al, double resolution, int simplifyPixelBufferSize, Collection<RectangleShape> smallBoxes)
        {
            RECTANGLE_D rect = rec.GetRectangle();
            if (resolution > 0 && smallBoxes != null
                && rect.Width() / resolution < simplifyPixelBufferSize && rect.Height() / resolution < simplifyPixelBufferSize)
            {
                smallBoxes.Add(new RectangleShape(rect.leftBottomPoint.X, rect.rightTopPoint.Y, rect.rightTopPoint.X, rect.leftBottomPoint.Y));
                return 0;
            }

            al.Add((int)rec.Data);
            return 1;
        }
    }
}
