/*
 * Implements the node layer of a page-backed R-tree: each Node wraps one DataPage and reads its
 * level, records and bounding box through it, and pages at level 1 become Leaf nodes while higher
 * pages become Child nodes. Searches (containment, overlap, nearest neighbour) start at a node and
 * open sub-nodes on demand from the child page number stored in each record. Insertion descends by
 * least enlargement and refreshes parent entries on the way back. An overflowing page is split
 * quadratically into its own page plus a free page, and a split of page 1 builds a new root there
 * one level higher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
#region rtree

	/// <summary>
	/// Base node; the virtual search, insert and split members are meant to be replaced by the leaf
	/// and child subclasses, and this class supplies the shared traversal and split logic.
	/// </summary>
	internal  class Node
	{
		/// <summary>
		/// Backing page for this node; every read and write goes through it, and changes are only
		/// persisted when Flush is called on it.
		/// </summary>
		protected DataPage dataPage;

		/// <summary>
		/// Record position, reset to 0 by GetFirstRecord and advanced by GetNextRecord alongside
		/// the page's own cursor.
		/// </summary>
		protected int cursor;
		/// <summary>
		/// Reopens the same page number as a typed page: level 1 yields a Leaf over a LeafPage, any
		/// other level a Child over a ChildPage, so callers get the subclass overrides for that
		/// page.
		/// </summary>
		internal static Node CreateBytype(DataPage dtPage)
		{
			Node nd;
			if (dtPage.GetLevel() == 1)
			{
				LeafPage lp = new LeafPage(dtPage.GetRtreeFile(), dtPage.PageNo, dtPage.GetFileType());
				nd = new Leaf(lp);
			}
			else
			{
				ChildPage cp = new ChildPage(dtPage.GetRtreeFile(),dtPage.PageNo, dtPage.GetFileType());
				nd = new Child(cp);
			}
			return nd;
		}

		internal Node(DataPage page)
		{
			dataPage = page;
		}
		
		#region GetSet_Method

		internal Gist_Ext_Id GetFileType()
		{
			Gist_Ext_Id gExtId = dataPage.GetFileType();
			return gExtId;
		}

		/// <summary>
		/// Passes when iterating the page's records ends in the EOF state and every reachable
		/// sub-node also passes; an empty node skips the record walk and has no subtrees to check.
		/// </summary>
		internal bool Check()
		{
			bool bRet = true;
			int rc = GetRecordCount();
			if (rc > 0)
			{
				for (Record rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
				{
				}

				if (IsEof() == false)
					bRet = false;
			}

			if (bRet == true)
			{
				// Walks every subtree even after one fails, and a failure in any subtree is kept in
				// the overall result.
				for (int i = 0; i < rc; i++)
				{
					Node nd = GetSubNode(i);
					if (nd == null)
						continue;

					bRet = nd.Check() && bRet;
				}
			}

			return bRet;
		}

		/// <summary>
		/// Follows the child page number stored in record index and wraps it as a typed node; a
		/// stored child of 0 means no child and yields null, as does a negative index.
		/// </summary>
		public Node GetSubNode(int index)
		{
			int count = GetRecordCount();
			if (index < 0 || index > count)
				return null;

			uint childPage = dataPage.GetRecord(index).GetChild();
			if (childPage == 0)
				return null;

			RtreeFile rtreeFile = dataPage.GetRtreeFile();
			Gist_Ext_Id gExtId = dataPage.GetFileType();
			DataPage child = new DataPage(rtreeFile, childPage, gExtId);
			Node nd = CreateBytype(child);
			return nd;

		}

		internal ushort GetLevel()
		{
			ushort level = dataPage.GetLevel();
			return level;
		}

		internal void SetLevel(ushort level)
		{
			dataPage.SetLevel(level);
		}

		public uint GetPageNo()
		{
			uint pageNo = dataPage.PageNo;
			return pageNo;
		}

		internal void SetPageNo(uint pageNo)
		{
			dataPage.SetPageNo(pageNo);
		}


		internal Record GetFirstRecord()
		{
			Record rec = dataPage.GetFirstRecord();
			cursor = 0;
			return rec;
		}

		internal Record GetNextRecord()
		{
			Record rec = dataPage.GetNextRecord();
			cursor++;
			return rec;
		}

		internal bool IsEof()
		{
			bool bRet = dataPage.IsEof();
			return bRet;
		}

		public int GetRecordCount()
		{
			int recordCount = dataPage.GetRecordCount();
			return recordCount;
		}

		/// <summary>
		/// Leaves report their own record count; inner nodes sum the totals of their sub-nodes,
		/// skipping entries without a child page, so the result counts only leaf records.
		/// </summary>
		internal int GetTotalRecordCount()
		{
			int totalRecordCount = 0;
			int nodeRecordCount = GetRecordCount();
			if (IsLeaf())
			{
				totalRecordCount = GetRecordCount();
				return totalRecordCount;
			}
			for (int i = 0; i < nodeRecordCount; ++i)
			{
				Node subNode = GetSubNode(i);
				if (subNode == null)
				{
					continue;
				}
				totalRecordCount += subNode.GetTotalRecordCount();
			}
			return totalRecordCount;
		}

		internal RECTANGLE_D GetMBB()
		{
			RECTANGLE_D rtBound = dataPage.GetMBB();
			return rtBound;
		}

		#endregion

		#region rectangle_判定
		internal bool IsContains(RECTANGLE_D rt)
		{
			bool bRet = false;
			bRet = GetMBB().IsContains(rt);
			return bRet;
		}

		internal bool IsContained(RECTANGLE_D rt)
		{
			bool bRet = false;
			bRet = GetMBB().IsContained(rt);
			return bRet;
		}

		internal bool IsOverlaps(RECTANGLE_D rt)
		{
			bool bRet = false;
			bRet = GetMBB().IsOverlaps(rt);
			return bRet;
		}

		#endregion

		#region GetAllRecordsIDSetInThisNode

		/// <summary>
		/// Inner-node collection: sums what each sub-node adds to al, passing the display
		/// parameters through unchanged so leaf-level code can use them.
		/// </summary>
		internal virtual int GetAllRecordsIDSetInThisNode(ref System.Collections.ArrayList al, double resolution, int simplifyPixelBufferSize, System.Collections.ObjectModel.Collection<RectangleShape> smallBoxes)
		{
			int resultRecordCont = 0;
			int n_rt = GetRecordCount();
			for (int i = 0; i < n_rt; i++)
			{
				Node nd = GetSubNode(i);
				resultRecordCont += nd.GetAllRecordsIDSetInThisNode(ref al, resolution, simplifyPixelBufferSize, smallBoxes);
			}
			return resultRecordCont;
		}
		/// <summary>
		/// Same recursive collection without the display parameters; returns the number of IDs
		/// added across the subtree.
		/// </summary>
		internal virtual int GetAllRecordsIDSetInThisNode(ref System.Collections.ArrayList al)
		{
			int n_al = 0;

			int n_rt = GetRecordCount();

			for (int i = 0; i < n_rt; i++)
			{
				Node nd = GetSubNode(i);
				n_al += nd.GetAllRecordsIDSetInThisNode(ref al);
			}

			return n_al;
		}

		#endregion

		#region GetNearest

		/// <summary>
		/// Best-first k-nearest search from nRoot rather than from this node; returns at most nMax
		/// record Data values cast to int, ordered by increasing minimum distance as they leave the
		/// candidate list.
		/// </summary>
		internal System.Collections.ArrayList GetNearest(RTreePoint p, Node nRoot, int nMax)
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			System.Collections.ArrayList nodes = new System.Collections.ArrayList();
			System.Collections.ArrayList candidates = new System.Collections.ArrayList();
			GetNearest(nRoot, p, double.PositiveInfinity, nMax, ref nodes, ref candidates, ref ret);
			return ret;
		}
		/// <summary>
		/// The three lists are shared across all recursive calls, so candidates found in one leaf
		/// stay pending and compete with those from later leaves.
		/// </summary>
		private void GetNearest(Node node, RTreePoint p, double nearest, int nMax,
			ref System.Collections.ArrayList nodeStack, ref System.Collections.ArrayList candidateStack, ref System.Collections.ArrayList resuLbStack)
		{
			if (node.IsLeaf())
			{
				// At a leaf, its records join the sorted candidates, and only those no farther
				// than nearest are released, because a pending node closer than that could still
				// hold a better match.
				AddToCandiateStack(node, p, ref candidateStack);

				AddCandiatesToResuLbStack(ref candidateStack, ref resuLbStack, nMax, nearest);
			}
			else
			{
				// Inner node: its sub-nodes are pushed by minimum distance, and the loop keeps
				// expanding the nearest one until the list is empty or nMax results exist.
				AddNodeToNodeStack(ref nodeStack, node, p);

				while (nodeStack.Count > 0 && resuLbStack.Count < nMax)
				{
					NodeElement nodeElement = (NodeElement)nodeStack[0];
					nodeStack.RemoveAt(0);
					// The bound for the node just taken is the distance of the next pending node;
					// with none left it is infinity, so the leaf may release every candidate up to
					// nMax.
					if (nodeStack.Count == 0)
					{
						nearest = double.PositiveInfinity;
					}
					else
					{
						nearest = ((NodeElement)nodeStack[0]).minDistance;
					}
					GetNearest(nodeElement.node, p, nearest, nMax, ref nodeStack, ref candidateStack, ref resuLbStack);
				}
			}
		}

		/// <summary>
		/// Adds one element per sub-node keyed by the minimum distance from p to its MBB, then
		/// sorts the whole list so element 0 is taken first.
		/// </summary>
		private static void AddNodeToNodeStack(ref System.Collections.ArrayList nodeStack, Node node, RTreePoint p)
		{
			for (int i = 0; i < node.GetRecordCount(); ++i)
			{
				Node node2 = node.GetSubNode(i);

				nodeStack.Add(new NodeElement(node2.GetMBB().GetMinDist(p), node2));
			}
			nodeStack.Sort();
		}

		/// <summary>
		/// Moves candidates from the front of the list into the results while they are within
		/// nearest; stops at the first one beyond it, since later ones are sorted after it.
		/// </summary>
		private static void AddCandiatesToResuLbStack(ref System.Collections.ArrayList candidateStack, ref System.Collections.ArrayList resuLbStack, int nMax, double nearest)
		{
			while (candidateStack.Count > 0 && resuLbStack.Count < nMax)
			{
				if (((RecordElement)candidateStack[0]).minDistance <= nearest)
				{
					resuLbStack.Add((int)((RecordElement)candidateStack[0]).record.Data);
					candidateStack.RemoveAt(0);
				}
				else
				{
					break;
				}
			}
		}
		/// <summary>
		/// Keys each leaf record by the minimum distance from p to its rectangle and re-sorts the
		/// merged candidate list.
		/// </summary>
		private static void AddToCandiateStack(Node node, RTreePoint p, ref System.Collections.ArrayList candidateStack)
		{
			int nRecordCount = node.GetRecordCount();
			for (int i = 0; i < nRecordCount; ++i)
			{
				Record rec = node.GetRecord(i);
				RECTANGLE_D recRt = rec.GetRectangle();
				candidateStack.Add(new RecordElement(recRt.GetMinDist(p), rec));
			}
			candidateStack.Sort();
		}

		#endregion

		#region Contain

		/// <summary>
		/// Descends only into entries whose rectangle contains rt, since no record under any other
		/// entry can contain it; returns the count added to al.
		/// </summary>
		internal virtual int Contains(RECTANGLE_D rt, ref System.Collections.ArrayList al)
		{
			int n_al = 0;
			int n_rt = GetRecordCount();

			for (int i = 0; i < n_rt; i++)
			{
				Record rec = GetRecord(i);

				if (rec.GetRectangle().IsContains(rt) == false)
					continue;

				Node nd = GetSubNode(i);
				n_al += nd.Contains(rt, ref al);
			}

			return n_al;
		}

		#endregion

		#region Contained

		/// <summary>
		/// If this node's whole MBB lies inside rt every record below qualifies and is collected
		/// without further tests; otherwise only entries that contain or overlap rt are descended
		/// into.
		/// </summary>
		internal virtual int Contained(RECTANGLE_D rt, ref System.Collections.ArrayList al)
		{
			int n_al = 0;
			int n_rt = GetRecordCount();

			if (IsContained(rt))
			{
				n_al = GetAllRecordsIDSetInThisNode(ref al);
				return n_al;
			}

			for (int i = 0; i < n_rt; i++)
			{
				Record rec = GetRecord(i);
				RECTANGLE_D r_mbr = rec.GetRectangle();

				if ((r_mbr.IsContains(rt) == true || r_mbr.IsOverlaps(rt) == true) == false)
					continue;

				Node nd = GetSubNode(i);
				n_al += nd.Contained(rt, ref al);
			}

			return n_al;
		}

		#endregion

		#region Overlap
		/// <summary>
		/// Rejects the node at once when its MBB misses rt, collects the whole subtree when the MBB
		/// lies inside rt, and otherwise recurses into entries that contain or overlap rt.
		/// </summary>
		internal virtual int Overlaps(RECTANGLE_D rt, ref System.Collections.ArrayList al, double resolution, int simplifyPixelBufferSize, System.Collections.ObjectModel.Collection<RectangleShape> smallBoxes)
		{
			int n_al = 0;
			if (IsOverlaps(rt) == false)
				return n_al;

			if (IsContained(rt))
			{
				n_al = GetAllRecordsIDSetInThisNode(ref al, resolution, simplifyPixelBufferSize, smallBoxes);
				return n_al;
			}

			int n_rt = GetRecordCount();
			for (int i = 0; i < n_rt; i++)
			{
				Record rec = GetRecord(i);
				RECTANGLE_D r_mbr = rec.GetRectangle();

				if ((r_mbr.IsContains(rt) == true || r_mbr.IsOverlaps(rt) == true) == false)
					continue;

				Node nd = GetSubNode(i);
				n_al += nd.Overlaps(rt, ref al, resolution, simplifyPixelBufferSize, smallBoxes);
			}

			return n_al;
		}
		/// <summary>
		/// Same pruning as the overload above, without the display parameters.
		/// </summary>
		internal virtual int Overlaps(RECTANGLE_D rt, ref System.Collections.ArrayList al)
		{
			int n_al = 0;
			if (IsOverlaps(rt) == false)
				return n_al;

			if (IsContained(rt))
			{
				n_al = GetAllRecordsIDSetInThisNode(ref al);
				return n_al;
			}

			int n_rt = GetRecordCount();
			for (int i = 0; i < n_rt; i++)
			{
				Record rec = GetRecord(i);
				RECTANGLE_D r_mbr = rec.GetRectangle();

				if ((r_mbr.IsContains(rt) == true || r_mbr.IsOverlaps(rt) == true) == false)
					continue;

				Node nd = GetSubNode(i);
				n_al += nd.Overlaps(rt, ref al);
			}

			return n_al;
		}
		#endregion

		#region DUMP

		internal string Dump()
		{
			return dataPage.Dump();
		}

		#endregion

		public Record GetRecord(int idx)
		{
			return dataPage.GetRecord(idx);
		}

		/// <summary>
		/// True when this node sits on page 1, the page that SplitRoot writes the new root to.
		/// </summary>
		public bool IsRoot()
		{
			bool bRet = false;

			uint level = GetPageNo();
			if (level == 1)
				bRet = true;

			return bRet;
		}

		/// <summary>
		/// Level 1 marks a leaf; higher levels hold entries that point to child pages.
		/// </summary>
		public bool IsLeaf()
		{
			bool bRet = false;

			int level = GetLevel();

			if (level == 1)
				bRet = true;

			return bRet;
		}

		internal bool IsChild()
		{
			return !IsLeaf();
		}

		/// <summary>
		/// Splits the rectangles in rectList into two lists of indexes into rectList, starting from
		/// the pair chosen by PickSeeds and assigning the rest one at a time.
		/// </summary>
		internal System.Collections.ArrayList[] QuadraticSplit(System.Collections.ArrayList rectList)
		{
			System.Collections.ArrayList idArray = new System.Collections.ArrayList();

			for (int i = 0; i < rectList.Count; i++)
			{
				idArray.Add(i);
			}

			int cnt = rectList.Count;

			//number of maximum records
			int nMax = dataPage.GetMaxRecordCount();
			//number for splitting[Fan-out Size × Fill Factor]
			int nSplitCount = (int)Math.Round(nMax * RtreeSpatialIndex.m_FillFactor);

			if (nSplitCount < 2)
				nSplitCount = 2;

			RECTANGLE_D[] rectArr = new RECTANGLE_D[cnt];
			rectList.CopyTo(rectArr);

			int[] seeds = PickSeeds(rectArr); //get seeds for first pair

			System.Collections.ArrayList leftList = new System.Collections.ArrayList();
			System.Collections.ArrayList rightList = new System.Collections.ArrayList();

			leftList.Add(seeds[0]);
			rightList.Add(seeds[1]);

			idArray.Remove(seeds[0]);//remove data from idArray because it is in the left list
			idArray.Remove(seeds[1]);//remove data from idArray because it is in the right list

			RECTANGLE_D mbr1 = rectArr[seeds[0]];
			RECTANGLE_D mbr2 = rectArr[seeds[1]];

			while (idArray.Count > 0)
			{
				// When one side needs exactly all remaining indexes to reach the minimum, it takes
				// them all; with a minimum of 3, one left entry and two unassigned, both go left.
				if (nSplitCount - leftList.Count == idArray.Count)
				{
					AddRest(ref idArray, ref leftList);
				}
				else if (nSplitCount - rightList.Count == idArray.Count)
				{
					AddRest(ref idArray, ref rightList);
				}
				else
				{
					PickNext(rectArr, ref idArray, ref leftList, ref rightList, ref mbr1, ref mbr2);
				}
			}
			return new System.Collections.ArrayList[] { leftList, rightList };
		}

		/// <summary>
		/// Picks the unassigned rectangle whose enlargement cost differs most between the two
		/// groups and gives it to the cheaper group, then grows that group's MBR so later picks see
		/// the new bounds.
		/// </summary>
		internal static void PickNext(RECTANGLE_D[] rectArr, ref System.Collections.ArrayList spRectList, ref System.Collections.ArrayList leftRectList, ref System.Collections.ArrayList rightRectList, ref RECTANGLE_D mbr1, ref RECTANGLE_D mbr2)
		{
			double targetFactor = double.MinValue;//difference of increased area between pair
			double increaseArea1 = 0;//increased area by left mbr
			double increaseArea2 = 0;//increased area by right mbr
			double leftArea = 0;
			double rightArea = 0;
			int targetId = -1;

			double mbr1Area = mbr1.GetArea();
			double mbr2Area = mbr2.GetArea();

			for (int i = 0; i < spRectList.Count; i++)
			{
				int id = (int)spRectList[i];

				//obtains the difference of area that is increased by adding rectangle
				increaseArea1 = mbr1.GetUnionMbbArea(rectArr[id]) - mbr1Area; //left
				increaseArea2 = mbr2.GetUnionMbbArea(rectArr[id]) - mbr2Area; //right

				// For example enlargements of 2 on the left and 7 on the right give 5; the largest
				// difference so far wins, and strict comparison keeps the earliest on ties.
				if (Math.Abs(increaseArea1 - increaseArea2) > targetFactor)
				{
					targetFactor = Math.Abs(increaseArea1 - increaseArea2);

					//choose the area that decreased added area
					leftArea = increaseArea1;//left
					rightArea = increaseArea2;//right

					targetId = id;
				}
			}

			//add area to entry with smaller MBR
			if (leftArea < rightArea)
			{
				leftRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr1 = mbr1.GetUnionMbb(rectArr[targetId]);
			}
			else if (rightArea < leftArea)
			{
				rightRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr2 = mbr2.GetUnionMbb(rectArr[targetId]);
			}
			//if area is same, allocate to a list that has smaller area
			else if (mbr1Area < mbr2Area)
			{
				leftRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr1 = mbr1.GetUnionMbb(rectArr[targetId]);
			}
			else if (mbr2Area < mbr1Area)
			{
				rightRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr2 = mbr2.GetUnionMbb(rectArr[targetId]);
			}
			// if area is same, allocate to a list that has smaller record number
			else if (leftRectList.Count < rightRectList.Count)
			{
				leftRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr1 = mbr1.GetUnionMbb(rectArr[targetId]);
			}
			else if (rightRectList.Count < leftRectList.Count)
			{
				rightRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr2 = mbr2.GetUnionMbb(rectArr[targetId]);
			}
			// if area is same, allocate to left
			else
			{
				leftRectList.Add(targetId);
				spRectList.Remove(targetId);

				mbr1 = mbr1.GetUnionMbb(rectArr[targetId]);
			}
		}

		/// <summary>
		/// Moves the unassigned indexes into rectList, removing each from spRectList as it goes.
		/// </summary>
		internal static void AddRest(ref System.Collections.ArrayList spRectList, ref System.Collections.ArrayList rectList)
		{
			for (int i = 0; i < spRectList.Count; i++)
			{
				int iId = (int)spRectList[i];
				rectList.Add(iId);
				spRectList.Remove(iId);
			}
		}

		/// <summary>
		/// Chooses the pair whose combined MBB wastes the most area; for unit squares at (0,0) and
		/// (4,4) the union is 25, giving 25 - 1 - 1 = 23. Fewer than two rectangles returns {0, 0}.
		/// </summary>
		internal static int[] PickSeeds(RECTANGLE_D[] rtArr)
		{
			int[] targetObjs = new int[2] { 0, 0 };
			int arraySize = rtArr.Length;

			double wastedArea = double.MinValue;
			for (int i = 0; i < arraySize; i++)
			{
				double iArea = rtArr[i].GetArea();
				for (int j = i + 1; j < arraySize; j++)
				{
					//(wasted_area) = (combined area) - (original area of data1) - (original area of data2) 
					double currAveragedArea = rtArr[i].GetUnionMbbArea(rtArr[j]) - iArea - rtArr[j].GetArea();
					if (currAveragedArea > wastedArea)//wasted area maximizing pair
					{
						targetObjs[0] = i;
						targetObjs[1] = j;
						wastedArea = currAveragedArea;
					}
				}
			}

			return targetObjs;
		}
		/// <summary>
		/// Refreshes the parent entry at index from the child's current MBB: always after a split,
		/// since the child lost records, otherwise only when the stored rectangle no longer
		/// contains the child's MBB.
		/// </summary>
		internal static void AdjustTree(Node n, int index, bool bSplitted)
		{
			Node nd = n.GetSubNode(index);
			Entry ent = (Entry)n.GetRecord(index);

			if (bSplitted == true)
			{
				ent.Rectangle_D = nd.GetMBB();
				UpdateEntry(n, ent, index);
			}
			else
			{
				RECTANGLE_D oldR = ent.GetRectangle();
				RECTANGLE_D newR = nd.GetMBB();
				if (oldR.IsContains(newR) == false)
				{
					ent.Rectangle_D = nd.GetMBB();
					UpdateEntry(n, ent, index);
				}
			}
			return;
		}
		/// <summary>
		/// Writes the entry into the page and flushes only if the write succeeded; the result is
		/// false when either step fails.
		/// </summary>
		internal static bool UpdateEntry(Node n, Entry ent, int index)
		{
			bool bRet = false;
			bRet = n.dataPage.UpdateEntry(ent, index);
			bRet = bRet ? n.dataPage.Flush() : bRet;

			return bRet;
		}

		/// <summary>
		/// Returns the entry needing the least area growth to cover rt, breaking ties by the
		/// smaller current area; an empty node returns 0.
		/// </summary>
		internal int FindLeastEnlargement(RECTANGLE_D rt)
		{
			double minEnlargedArea = Double.MaxValue;
			int childIndex = 0;

			int nCnt = this.GetRecordCount();

			for (int i = 0; i < nCnt; i++)
			{
				Entry ent = (Entry)GetRecord(i);

				double entryArea = ent.Rectangle_D.GetArea();
				double enlargedArea = ent.Rectangle_D.GetUnionMbbArea(rt) - entryArea;

				if (enlargedArea < minEnlargedArea)
				{
					minEnlargedArea = enlargedArea;
					childIndex = i;
				}
				else if (enlargedArea == minEnlargedArea)
				{
					Entry compareEntry = (Entry)GetRecord(childIndex);
					RECTANGLE_D rectComp = compareEntry.GetRectangle();
					if (entryArea < rectComp.GetArea())
						childIndex = i;
				}
			}
			return childIndex;
		}

		/// <summary>
		/// Inner-node insert: descends into the least-enlargement child, fixes that child's entry
		/// afterwards, and when the child reports two split nodes adds an entry here for the second
		/// one.
		/// </summary>
		internal virtual bool InsertRecord(Record rec, ref Node[] nodelist)
		{
			Node[] target = new Node[0];

			RECTANGLE_D rt = rec.GetRectangle();

			int idx = FindLeastEnlargement(rt);
			Node nd = GetSubNode(idx);
			bool bSuccess = nd.InsertRecord(rec, ref target);

			bool bNodeAdded = false;

			if (target.Length == 2)
				bNodeAdded = true;

			AdjustTree(this, idx, bNodeAdded);

			// The following sentences execute 
			// only when there is a node which is split out from child nodes
			if (bNodeAdded)
			{
				// The first record object is reused as a template; RecordHeader is a struct, so
				// the header copy must be assigned back for the new child page number to take
				// effect.
				Entry newRecord = (Entry)GetFirstRecord();
				RecordHeader recHeader = newRecord.RecordHeader;
				recHeader.childNodeId = target[1].GetPageNo();
				newRecord.RecordHeader = recHeader;
				newRecord.Rectangle_D = target[1].GetMBB();
				bSuccess = InsertRecordInThisNode(newRecord, ref nodelist);
			}
			return bSuccess;
		}

		/// <summary>
		/// Inserts and flushes when the page has room; a full page is split, and when this is page
		/// 1 the two halves are then placed under a new root.
		/// </summary>
		internal bool InsertRecordInThisNode(Record rec, ref Node[] nodeList)
		{
			bool bRet = true;

			int nMaxRec = dataPage.GetMaxRecordCount();
			int recCount = GetRecordCount();
			if (recCount < nMaxRec)
			{
				bRet = dataPage.InsertRecord(rec);
				bRet = bRet ? dataPage.Flush() : bRet;
			}
			else
			{
				bRet = SplitNode(rec, out nodeList);
				if (IsRoot())
				{
					bRet = bRet ? SplitRoot(nodeList) : bRet;
				}
			}
			return bRet;
		}

		/// <summary>
		/// Distributes the current records plus insertRec over the two nodes in nodeListIn: the
		/// left keeps this page number and level, the right gets a free page; the result is false
		/// if any insert or flush fails.
		/// </summary>
		internal bool SplitNodeByType(Record insertRec, Node[] nodeListIn, out Node[] nodeListOut)
		{
			nodeListOut = new Node[0];

			bool bRet = true;
			int recCount = GetRecordCount();

			int n_newRecord_cnt = recCount + 1;

			Record[] recArray = new Record[n_newRecord_cnt];
			System.Collections.ArrayList spRecordList = new System.Collections.ArrayList();

			//=================obtain curr record info and mbr============
			RECTANGLE_D[] rtArr = new RECTANGLE_D[n_newRecord_cnt];
			int i = 0;
			for (; i < recCount; i++)
			{
				recArray[i] = GetRecord(i);
				rtArr[i] = recArray[i].GetRectangle();
				spRecordList.Add(rtArr[i]);
			}

			//add the new record with old records
			recArray[recCount] = insertRec;
			rtArr[recCount] = insertRec.GetRectangle();
			RECTANGLE_D rt = insertRec.GetRectangle();
			spRecordList.Add(rt);

			System.Collections.ArrayList[] splittedRecordArray = QuadraticSplit(spRecordList);

			uint curPageNo = GetPageNo();
			ushort level = GetLevel();

			//===============Left Node==================
			nodeListIn[0].SetPageNo(curPageNo);
			nodeListIn[0].SetLevel(level);

			for (i = 0; i < splittedRecordArray[0].Count; ++i)
			{
				int id = (int)splittedRecordArray[0][i];
				bool iRet = nodeListIn[0].dataPage.InsertRecord(recArray[id]);
				bRet = bRet && iRet;
			}

			bool lRet = nodeListIn[0].dataPage.Flush();
			bRet = bRet && lRet;

			//================Right Node ===============
			uint freePageNo = GetFreePageNo();
			nodeListIn[1].SetPageNo(freePageNo);
			nodeListIn[1].SetLevel(level);

			for (i = 0; i < splittedRecordArray[1].Count; i++)
			{
				int id = (int)splittedRecordArray[1][i];
				bool iRet = nodeListIn[1].dataPage.InsertRecord(recArray[id]);
				bRet = bRet && iRet;
			}

			bool rRet = nodeListIn[1].dataPage.Flush();

			nodeListOut = nodeListIn;
			bRet = bRet && rRet;
			return bRet;
		}

		private uint GetFreePageNo()
		{
			uint freePageNo = dataPage.GetFreePageNo();
			return freePageNo;
		}

		/// <summary>
		/// Base split does nothing and returns false with a null list; subclasses supply the split
		/// nodes.
		/// </summary>
		internal virtual bool SplitNode(Record rec, out Node[] nodeList)
		{
			nodeList = null;
			return false;
		}
		/// <summary>
		/// The left half still carries page 1, so it is moved to a free page first; only then can
		/// the new root, one level higher, be written to page 1 with an entry for each half.
		/// </summary>
		internal bool SplitRoot(Node[] a)
		{
			bool bRet = false;

			Node leftNd = a[0];
			Node rightNd = a[1];

			//Move the Left Node to newly allocated free region
			MoveNodeToLast(leftNd);

			RtreeFile rtreeFile = dataPage.GetRtreeFile();
			Gist_Ext_Id gExtId = dataPage.GetFileType();
			ChildPage cp = new ChildPage(rtreeFile, gExtId);
			cp.SetPageNo(1);
			ushort newLevel = (ushort)(leftNd.GetLevel() + 1);
			cp.SetLevel(newLevel);

			Child chd = new Child(cp);

			//=========== Entry for Left Node ================
			RecordHeader recHeader;
			// Point files store entries with point-sized keys and other files with rectangle-sized
			// keys, both depending on whether the file stores floats.
			if (gExtId == Gist_Ext_Id.rt_point_ext_id)
			{
				recHeader.keyLength = (ushort)RTreePoint.GetSize(rtreeFile.IsFloat);
			}
			else
			{
				recHeader.keyLength = (ushort)RECTANGLE_D.GetSize(rtreeFile.IsFloat);
			}
			recHeader.elementLength = 0;
			recHeader.childNodeId = leftNd.dataPage.PageNo;

			RECTANGLE_D left_mbr = leftNd.dataPage.GetMBB();
			RECTANGLE_D right_mbr = rightNd.dataPage.GetMBB();

			Entry entL = new Entry(recHeader, left_mbr);

			//=========== Entry for Right Node ================
			recHeader.childNodeId = rightNd.dataPage.PageNo;

			Entry entR = new Entry(recHeader, right_mbr);

			//Insert the Record to root
			bRet = chd.dataPage.InsertRecord(entL);
			bRet = bRet ? chd.dataPage.InsertRecord(entR) : bRet;

			bRet = bRet ? chd.dataPage.Flush() : bRet;

			return bRet;
		}

		/// <summary>
		/// Gives the node a free page number and flushes it there, so its old page can be reused.
		/// </summary>
		internal void MoveNodeToLast(Node node)
		{
			uint freePageNo = dataPage.GetFreePageNo();
			node.SetPageNo(freePageNo);
			node.dataPage.Flush();
		}

		/// <summary>
		/// Finds the leaf and position holding delRec and deletes it there; returns false and
		/// changes nothing when no leaf is found.
		/// </summary>
		internal bool Delete(Record delRec)
		{
			bool bRet = false;

			int idx = -1;
			Leaf ld = null;

			bRet = FindLeaf(delRec, ref idx, out ld);
			if (bRet == true)
				ld.DeleteRecord(idx);

			return bRet;
		}

		/// <summary>
		/// Searches sub-nodes whose MBB contains the record's point, or contains its rectangle in
		/// non-point files, and stops at the first subtree that reports a match.
		/// </summary>
		internal virtual bool FindLeaf(Record rec, ref int idx, out Leaf leafToDel)
		{
			bool bRet = false;
			leafToDel = null;
			int recCount = GetRecordCount();

			Gist_Ext_Id gExtId = GetFileType();

			for (int i = 0; i < recCount; i++)
			{
				Node subNd = GetSubNode(i);
				if (subNd == null)
					continue;
				if (gExtId == Gist_Ext_Id.rt_point_ext_id)
				{
					bRet = FindPointRecordLeaf(rec, ref idx, out leafToDel, subNd);
				}
				else
				{
					bRet = FindRectRecordLeaf(rec, ref idx, out leafToDel, subNd);
				}
				if (bRet)
					break;
			}
			return bRet;
		}

		private static bool FindPointRecordLeaf(Record rec, ref int idx, out Leaf leafToDel, Node subNode)
		{
			bool bRet = false;
			leafToDel = null;
			RECTANGLE_D sbMbr = subNode.GetMBB();
			RTreePoint pt = rec.GetPoint();
			if (sbMbr.IsContains(pt))
			{
				bRet = subNode.FindLeaf(rec, ref idx, out leafToDel);
			}
			return bRet;
		}

		private static bool FindRectRecordLeaf(Record rec, ref int idx, out Leaf leafToDel, Node subNode)
		{
			bool bRet = false;
			leafToDel = null;
			RECTANGLE_D rt = rec.GetRectangle();
			if (subNode.IsContains(rt))
			{
				bRet = subNode.FindLeaf(rec, ref idx, out leafToDel);
			}
			return bRet;
		}

		/// <summary>
		/// Removes the record and flushes at once so the deletion reaches the file.
		/// </summary>
		internal void DeleteRecord(int idx)
		{
			dataPage.DeleteRecord(idx);
			dataPage.Flush();
		}
	}

	/// <summary>
	/// Inner node over a ChildPage; it only changes how a split creates its two result nodes.
	/// </summary>
	internal class Child : Node
	{

		public Child(ChildPage page)
			: base(page)
		{
		}

		/// <summary>
		/// Creates two fresh inner nodes of the same file type and lets SplitNodeByType assign page
		/// numbers, level and records to them.
		/// </summary>
		internal override bool SplitNode(Record insertRec, out Node[] nodeList)
		{
			bool bRet = false;

			RtreeFile rtreeTree = dataPage.GetRtreeFile();
			Gist_Ext_Id gExtId = dataPage.GetFileType();
			ChildPage cp1 = new ChildPage(rtreeTree, gExtId);
			Child chd1 = new Child(cp1);

			ChildPage cp2 = new ChildPage(rtreeTree, gExtId);
			Child chd2 = new Child(cp2);

			Child[] nodeListIn = new Child[2] { chd1, chd2 };

			bRet = SplitNodeByType(insertRec, nodeListIn, out nodeList);
			return bRet;
		}
	}

	 /// <summary>
	 /// Event arguments carrying one arbitrary object, which is null when built with the
	 /// parameterless constructor.
	 /// </summary>
	 [Serializable]
	public class AddedGeoCollectionEventArgs : EventArgs
	{
		[System.Reflection.Obfuscation(Exclude = true)]
		private object item;

		public AddedGeoCollectionEventArgs() : this(null) { }

		public AddedGeoCollectionEventArgs(object item) { this.item = item; }

		public object Item
		{
			get { return (item); }
			set { item = value; }
		}
	}	
#endregion
}
