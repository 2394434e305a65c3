/*
 * Holds one entry of an R-tree under construction: a bounding box wrapped in a
 * LorroTroREntrySaver, the index of the node holding it, an optional child node index, and
 * subdivision and subfile numbers. CaclEnlgmt scores another entry against this one. For leaves
 * the score is the longer side of their union box; otherwise it is the area of the union box that
 * neither box covers. SetChild must run before SetInNode, because SetInNode only tells a child
 * about its parent once the child's index is recorded.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
	internal class CreaterREntry
	{
		/// <summary>
		/// Stays -1 until SetInNode records the containing node.
		/// </summary>
		private int inNodeIndex;
		private bool hasChild;
		private LorroTroREntrySaver entrySaver;
		/// <summary>
		/// Stays -1 until SetChild. SetInNode uses it as the child's position in the rTree list.
		/// </summary>
		private int childIndex;
		private CreaterRNode child;
		private ushort subdivisionIndex;
		private ushort subfileIndex;

		public LorroTroREntrySaver EntrySaver
		{
			get { return entrySaver; }
			set { entrySaver = value; }
		}

		public int ChildIndex
		{
			get { return childIndex; }
			private set { childIndex = value; }
		}

		public CreaterRNode Child
		{
			get { return child; }
			set { child = value; }
		}

		public ushort SubdivisionIndex
		{
			get { return subdivisionIndex; }
			set { subdivisionIndex = value; }
		}

		public ushort SubfileIndex
		{
			get { return subfileIndex; }
			set { subfileIndex = value; }
		}

		public CreaterREntry()
			: this(new LorroTroREntrySaver(new RectangleShape()))
		{ }

		public CreaterREntry(RectangleShape box)
			: this(new LorroTroREntrySaver(box))
		{ }

		public CreaterREntry(LorroTroREntrySaver saver)
		{
			EntrySaver = saver;
			hasChild = false;
			ChildIndex = -1;
			inNodeIndex = -1;
		}

		/// <summary>
		/// Non-leaf result is union area minus both areas plus their overlap. For boxes x[0,4]
		/// y[0,4] and x[2,6] y[1,5]: 30 - 16 - 16 + 6 = 4.
		/// </summary>
		public double CaclEnlgmt(CreaterREntry pREntry, bool isLeaf)
		{
			double enlrgmt1 = OutSideEntryMap(pREntry, isLeaf);
			if (isLeaf)
			{
				return enlrgmt1;
			}

			double enlrgmt2 = InSideEntryMap(pREntry);

			return enlrgmt1 - (EntrySaver.EntryBox.Width * EntrySaver.EntryBox.Height)
			                - (pREntry.EntrySaver.EntryBox.Width * pREntry.EntrySaver.EntryBox.Height)
			                + enlrgmt2;
		}

		private double OutSideEntryMap(CreaterREntry pREntry, bool isLeaf)
		{
			double xmin = EntrySaver.EntryBox.UpperLeftPoint.X < pREntry.EntrySaver.EntryBox.UpperLeftPoint.X ? EntrySaver.EntryBox.UpperLeftPoint.X : pREntry.EntrySaver.EntryBox.UpperLeftPoint.X;
			double ymin = EntrySaver.EntryBox.LowerRightPoint.Y < pREntry.EntrySaver.EntryBox.LowerRightPoint.Y ? EntrySaver.EntryBox.LowerRightPoint.Y : pREntry.EntrySaver.EntryBox.LowerRightPoint.Y;
			double xmax = EntrySaver.EntryBox.LowerRightPoint.X > pREntry.EntrySaver.EntryBox.LowerRightPoint.X ? EntrySaver.EntryBox.LowerRightPoint.X : pREntry.EntrySaver.EntryBox.LowerRightPoint.X;
			double ymax = EntrySaver.EntryBox.UpperLeftPoint.Y > pREntry.EntrySaver.EntryBox.UpperLeftPoint.Y ? EntrySaver.EntryBox.UpperLeftPoint.Y : pREntry.EntrySaver.EntryBox.UpperLeftPoint.Y;

			if (isLeaf)
			{
				//modified for SSTree
				double xoffset = xmax - xmin;
				double yoffset = ymax - ymin;

				double temp = xoffset > yoffset ? xoffset : yoffset;
				return temp;
			}
			else
			{
				return (xmax - xmin) * (ymax - ymin);
			}
		}

		/// <summary>
		/// xmax and ymax take the larger low edges, and xmin and ymin the smaller high edges, so an
		/// overlap makes both differences negative.
		/// </summary>
		private double InSideEntryMap(CreaterREntry pREntry)
		{
			double xmax = EntrySaver.EntryBox.UpperLeftPoint.X > pREntry.EntrySaver.EntryBox.UpperLeftPoint.X ? EntrySaver.EntryBox.UpperLeftPoint.X : pREntry.EntrySaver.EntryBox.UpperLeftPoint.X;
			double ymax = EntrySaver.EntryBox.LowerRightPoint.Y > pREntry.EntrySaver.EntryBox.LowerRightPoint.Y ? EntrySaver.EntryBox.LowerRightPoint.Y : pREntry.EntrySaver.EntryBox.LowerRightPoint.Y;
			double xmin = EntrySaver.EntryBox.LowerRightPoint.X < pREntry.EntrySaver.EntryBox.LowerRightPoint.X ? EntrySaver.EntryBox.LowerRightPoint.X : pREntry.EntrySaver.EntryBox.LowerRightPoint.X;
			double ymin = EntrySaver.EntryBox.UpperLeftPoint.Y < pREntry.EntrySaver.EntryBox.UpperLeftPoint.Y ? EntrySaver.EntryBox.UpperLeftPoint.Y : pREntry.EntrySaver.EntryBox.UpperLeftPoint.Y;

			// Either axis without overlap gives 0. In the example above, (2-4)*(1-4) = 6.
			if (xmin <= xmax || ymin <= ymax)
			{
				return 0.0;
			}
			else
			{
				return (xmax - xmin) * (ymax - ymin);
			}
		}

		/// <summary>
		/// Sets only the index and flag; the Child property is left unchanged.
		/// </summary>
		public void SetChild(CreaterRNode childNode)
		{
			ChildIndex = childNode.Index;
			hasChild = true;
		}

		/// <summary>
		/// rTree is indexed by ChildIndex, so a node's Index has to match its position in that
		/// list.
		/// </summary>
		public void SetInNode(int nodeIndex, int entryIndex, ref List<CreaterRNode> rTree)
		{
			inNodeIndex = nodeIndex;
			if (hasChild)
			{
				rTree[ChildIndex].SetParent(inNodeIndex, entryIndex);
			}
		}
	}
}
