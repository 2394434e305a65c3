/*
 * Sorts the entries of one R-tree leaf into point, line and polygon lists of ShpInfo, each built
 * from the entry's object index, label and geometry type. It also records the leaf's box and the
 * box's center. The lists are null until Shift runs, and each call to Shift replaces them. If the
 * caller asks, each entry's label is also appended, in leaf order, to a list the caller owns.
 */
using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class ShifterRTreeSubdivision
    {
        #region Private Fields

        /// <summary>
        /// The value is stored and exposed only; nothing here reads it.
        /// </summary>
        private byte accuracy;

        private List<ShpInfo> indexPoints;

        private List<ShpInfo> polylines;

        private List<ShpInfo> polygons;

        private double longitudeCenterReal;

        private double latitudeCenterReal;

        private RectangleShape subRTreeBox;

        #endregion

        #region Properties

        public byte Accuracy { get { return accuracy; } private set { accuracy = value; } }

        public List<ShpInfo> IndexPoints { get { return indexPoints; } private set { indexPoints = value; } }

        public List<ShpInfo> Polylines { get { return polylines; } private set { polylines = value; } }

        public List<ShpInfo> Polygons { get { return polygons; } private set { polygons = value; } }

        public double LongitudeCenterReal { get { return longitudeCenterReal; } private set { longitudeCenterReal = value; } }

        public double LatitudeCenterReal { get { return latitudeCenterReal; } private set { latitudeCenterReal = value; } }

        public RectangleShape SubBox { get { return subRTreeBox; } private set { subRTreeBox = value; } }

        #endregion

        #region Constructor

        public ShifterRTreeSubdivision(byte accuracy)
        {
            Accuracy = accuracy;
        }
        #endregion

        #region Functions
        /// <summary>
        /// The three lists are rebuilt on every call, so results from an earlier leaf are
        /// discarded. lblDatas is touched only when addLblDatas is true, so it may be null
        /// otherwise.
        /// </summary>
        public void Shift(CreaterRNode RTreeLeaf, RectangleShape Box, List<string> lblDatas, bool addLblDatas)
        {
            SubBox = Box;
            HandleBox(Box);
            IndexPoints = new List<ShpInfo>();
            Polylines = new List<ShpInfo>();
            Polygons = new List<ShpInfo>();

            List<CreaterREntry> lst = new List<CreaterREntry>();
            lst = RTreeLeaf.AllLeafREntrys;
            // The loop walks the leaf's own AllLeafREntrys list, so the entries come out in the
            // leaf's order.
            foreach (var item in lst)
            {
                if (addLblDatas)
                {
                    // The label is added before the type check, so entries of an unhandled type
                    // still contribute a label even though they are left out of all three lists.
                    lblDatas.Add(item.EntrySaver.Label);
                }
                switch (item.EntrySaver.Type)
                {
                    case WellKnownType.Point:
                        IndexPoints.Add(new ShpInfo(item.EntrySaver.ObjIndex, item.EntrySaver.Label, item.EntrySaver.TinyGeoObjectType));
                        break;
                    case WellKnownType.Line:
                        Polylines.Add(new ShpInfo(item.EntrySaver.ObjIndex, item.EntrySaver.Label, item.EntrySaver.TinyGeoObjectType));
                        break;
                    case WellKnownType.Polygon:
                        Polygons.Add(new ShpInfo(item.EntrySaver.ObjIndex, item.EntrySaver.Label, item.EntrySaver.TinyGeoObjectType));
                        break;
                    // An entry with any other WellKnownType is dropped from the geometry lists.
                    default:
                        break;
                }
            }
        }

        private void HandleBox(RectangleShape box)
        {
            // The center is the midpoint of the corners. For example, UpperLeft (10, 50) and
            // LowerRight (20, 40) give a longitude of 15 and a latitude of 45.
            LongitudeCenterReal = (box.LowerRightPoint.X + box.UpperLeftPoint.X) / 2;
            LatitudeCenterReal = (box.UpperLeftPoint.Y + box.LowerRightPoint.Y) / 2;
        }
        #endregion
    }
}
