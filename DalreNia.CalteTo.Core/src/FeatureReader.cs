/*
 * Turns the features of a layer into small pieces, stores them in six binary files that share a
 * path prefix, and builds an R-tree over the pieces' bounding rectangles. BuildRTree must run
 * first: ReadEachInfo splits each feature, writes each piece's data record plus an 8-byte offset
 * in the matching index file, and collects one saver per piece. It then inserts the savers into
 * the tree, and the tree is walked and its labels adjusted. ReadPoint, ReadLine and ReadPolygon
 * later fetch a piece by its object index. They open readers on first use, and those readers stay
 * open until CloseReadStream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal class FeatureReader
    {
        /// <summary>
        /// Readers come in data/index pairs. Each pair is opened together on first read and closed
        /// together in CloseReadStream.
        /// </summary>
        private BinaryReader pointReader, pointidxReader, lineReader, lineidxReader, polygonReader, polygonidxReader;

        private CreaterRTree createrRtree;
        private string lorroTroPath;
        private int rTreeMaxNode;
        private double splitBaseNumber;
        private int maxNode;
        private List<string> lableColumnNames;
        private FeatureLayer FeatureLayer;
        /// <summary>
        /// Feature ids in processing order. Savers are inserted into the tree in this order, and
        /// each geometry type's piece numbering follows it.
        /// </summary>
        private Collection<string> ids;
        /// <summary>
        /// Used as a power of two: point squares have a half-width of extentWidthLimitation /
        /// 2^accuray.
        /// </summary>
        private int accuray;
        private double extentWidthLimitation;

        /// <summary>
        /// Set during ReadEachInfo from the feature with id "1". It keeps its default until
        /// BuildRTree has run, and also when that feature's type matches no case.
        /// </summary>
        private TinyGeoFileType tinyGeoFileType;
        public TinyGeoFileType TinyGeoFileType
        {
            get
            {
                return tinyGeoFileType;
            }
        }

        /// <summary>
        /// Only copies settings. No file is touched until BuildRTree.
        /// </summary>
        public FeatureReader(LorroTroParameters lorroTroParameters, Parameter parameter, string lorroTroPath, int maxNode, double extentWidthLimitation)
        {
            lableColumnNames = lorroTroParameters.LblColumnNames;
            FeatureLayer = lorroTroParameters.FeatureLayer;
            this.lorroTroPath = lorroTroPath;
            splitBaseNumber = parameter.SplitBaseNumber;
            rTreeMaxNode = parameter.RTreeMaxNode;
            this.maxNode = maxNode;
            ids = lorroTroParameters.Ids;
            accuray = lorroTroParameters.Accuray;
            this.extentWidthLimitation = extentWidthLimitation;
        }

        /// <summary>
        /// The tree must exist before ReadEachInfo, because InsertToRtree calls SetMax and Insert
        /// on it. TraveFromLeaf and ModifyLable run only after every piece has been inserted. Each
        /// call recreates the six files.
        /// </summary>
        public  CreaterRTree BuildRTree()
        {
            createrRtree = new CreaterRTree(maxNode, 2, accuray, extentWidthLimitation);
            ReadEachInfo();
            createrRtree.TraveFromLeaf();
            createrRtree.ModifyLable();
            return createrRtree;
        }

        /// <summary>
        /// Returns the stored vertices in file order. Every point carries the same label taken from
        /// ReadInfo.
        /// </summary>
        public List<ShpPoint> ReadLine(ShpInfo ReadInfo)
        {
            LineShape lineShape = ReadLineDatas(ReadInfo.ObjIndex);
            List<ShpPoint> points = new List<ShpPoint>();
            ShpPoint shpPoint;
            foreach (Vertex item in lineShape.Vertices)
            {
                shpPoint = new ShpPoint();
                shpPoint.Vertex = item;
                shpPoint.Lable = ReadInfo.Lable;
                points.Add(shpPoint);
            }
            return points;
        }

        /// <summary>
        /// Squared distance, with no square root, because callers only compare values. For example,
        /// (0,0) to (3,4) gives 25.
        /// </summary>
        private static double GetDistance2(Vertex source, Vertex des)
        {
            double distance = Math.Pow((source.X - des.X), 2) + Math.Pow((source.Y - des.Y), 2);
            return distance;
        }

        /// <summary>
        /// Flattens a stored polygon into one point sequence. Each inner ring is spliced in right
        /// after the outer vertex nearest to that ring's first vertex, and then that outer vertex
        /// is repeated to close the detour.
        /// </summary>
        public List<ShpPoint> ReadPolygon(ShpInfo ReadInfo)
        {
            List<ShpPoint> polyPoints = new List<ShpPoint>();
            PolygonShape polygonShape = ReadShapeDatas(ReadInfo.ObjIndex);
            Vertex vertex;
            ShpPoint shpPoint;
            foreach (Vertex item in polygonShape.OuterRing.Vertices)
            {
                vertex = item;
                shpPoint = new ShpPoint();
                shpPoint.Vertex = vertex;
                shpPoint.Lable = ReadInfo.Lable;
                polyPoints.Add(shpPoint);
            }

            for (int i = 0; i < polygonShape.InnerRings.Count; i++)
            {
                // Searches for the closest outer vertex. Because the comparison is strict, the
                // first of several equally near vertices wins.
                double distance = double.MaxValue;
                int pari = -1;
                for (int j = 0; j < polyPoints.Count; j++)
                {
                    double dis = GetDistance2(polyPoints[j].Vertex, polygonShape.InnerRings[i].Vertices[0]);
                    if (dis < distance)
                    {
                        pari = j;
                        distance = dis;
                    }
                }
                // Several inner rings can attach to the same outer vertex. Their ring indices are
                // kept in the order the rings are stored.
                polyPoints[pari].IsConnectToInner = true;
                polyPoints[pari].Indices.Add(i);
            }

            // Example: outer ring A,B,C,D and one hole h1,h2,h3 nearest B give A,B,h1,h2,h3,B,C,D.
            // The second B is the same ShpPoint object as the first.
            List<ShpPoint> polyPointOut = new List<ShpPoint>();
            for (int i = 0; i < polyPoints.Count; i++)
            {
                polyPointOut.Add(polyPoints[i]);
                if (polyPoints[i].IsConnectToInner)
                {
                    foreach (int item in polyPoints[i].Indices)
                    {
                        int ind = item;
                        foreach (Vertex item2 in polygonShape.InnerRings[ind].Vertices)
                        {
                            vertex = item2;
                            shpPoint = new ShpPoint();
                            shpPoint.Vertex = vertex;
                            shpPoint.Lable = ReadInfo.Lable;
                            polyPointOut.Add(shpPoint);
                        }
                        polyPointOut.Add(polyPoints[i]);
                    }
                }
            }
            return polyPointOut;
        }

        public ShpPoint ReadPoint(ShpInfo ReadInfo)
        {
            PointShape point = ReadPointDatas(ReadInfo.ObjIndex);
            // A point record holds only X and Y. The label comes from ReadInfo, not from the file.
            return new ShpPoint() { Vertex = new Vertex(point.X, point.Y), Lable = ReadInfo.Lable };
        }

        /// <summary>
        /// FileMode.Create truncates any existing files, so a second build overwrites the earlier
        /// data.
        /// </summary>
        private void ReadEachInfo()
        {
            FileStream stm = new FileStream(lorroTroPath + ".point", FileMode.Create, FileAccess.Write);
            BinaryWriter pointWriter = new BinaryWriter(stm);
            BinaryWriter pointidxWriter = new BinaryWriter(new FileStream(lorroTroPath + ".pointidx", FileMode.Create, FileAccess.Write));
            BinaryWriter lineWriter = new BinaryWriter(new FileStream(lorroTroPath + ".line", FileMode.Create, FileAccess.Write));
            BinaryWriter lineidxWriter = new BinaryWriter(new FileStream(lorroTroPath + ".lineidx", FileMode.Create, FileAccess.Write));
            BinaryWriter polyWriter = new BinaryWriter(new FileStream(lorroTroPath + ".shape", FileMode.Create, FileAccess.Write));
            BinaryWriter polyidxWriter = new BinaryWriter(new FileStream(lorroTroPath + ".shapeidx", FileMode.Create, FileAccess.Write));
            // d is the half-width of point squares, and ratio is the line split length and polygon
            // cell size. Example: extentWidthLimitation 360 and accuray 8 give d = 1.40625; with
            // splitBaseNumber 0.001, ratio = 1.40625 * 65536 * 0.001 = 92.16.
            double d = extentWidthLimitation / (1 << accuray);
            double ratio = d * 65536 * splitBaseNumber;
            int indexPolygon = 0, indexPoint = 0, indexLine = 0;

            // The file type comes only from the feature with id "1". A layer with mixed geometry
            // gets that feature's type.
            Feature firstFeature = FeatureLayer.QueryTools.GetFeatureById("1", lableColumnNames);
            switch (firstFeature.GetShape().GetWellKnownType())
            {
                case WellKnownType.Line:
                case WellKnownType.Multiline:
                    tinyGeoFileType = TinyGeoFileType.Polyline;
                    break;

                case WellKnownType.Point:
                case WellKnownType.Multipoint:
                    tinyGeoFileType = TinyGeoFileType.Point;
                    break;

                case WellKnownType.Polygon:
                case WellKnownType.Multipolygon:
                    tinyGeoFileType = TinyGeoFileType.Polygon;
                    break;

                default:
                    break;
            }
            List<LorroTroREntrySaver> savers = new List<LorroTroREntrySaver>();
            for (int i=0;i<ids.Count;i++)
            {
                string inTableFeatureId = ids[i];
                Feature feat = FeatureLayer.QueryTools.GetFeatureById(inTableFeatureId.ToString(), lableColumnNames);
                BaseShape featureShaper = feat.GetShape();
                // Every label column value is followed by "|". For example, values "Oak" and "7"
                // give "Oak|7|", and no columns give "".
                string lables = "";
                foreach (string columnName in lableColumnNames)
                {
                    lables = lables.Insert(lables.Length, feat.ColumnValues[columnName] + "|");
                }
                // 1 for point features and 513 (1 + 512) for all others.
                ushort colScaleRange = 1;
                if (feat.GetWellKnownType() != WellKnownType.Point)
                {
                    colScaleRange = 1 + 512;
                }
                // Each branch numbers its pieces with a running counter for its geometry type.
                // That number is the piece's slot in the matching index file, which Read*Datas
                // later seeks to. Shapes of any other type, such as Multipoint, produce no pieces.
                if (featureShaper.GetWellKnownType() == WellKnownType.Point)
                {
                    PointShape point = featureShaper as PointShape;
                    // A square of half-width d around the point, given as left, top, right,
                    // bottom.
                    RectangleShape rect = new RectangleShape(point.X - d, point.Y + d, point.X + d, point.Y - d);
                    WritePointDatas(point, pointWriter, pointidxWriter);
                    LorroTroREntrySaver saver = new LorroTroREntrySaver(rect, WellKnownType.Point, indexPoint, lables, colScaleRange);
                    indexPoint++;
                    savers.Add(saver);
                }
                else if (featureShaper.GetWellKnownType() == WellKnownType.Line)
                {
                    // The line is cut into pieces of about ratio length. Each piece gets its own
                    // bounding box and index.
                    var Lines = ShapeSplitter.SplitPolyline(featureShaper as LineShape, ratio);
                    foreach (LineShape l in Lines.Lines)
                    {
                        LineShape line = l as LineShape;
                        RectangleShape rect = line.GetBoundingBox();
                        WriteLineDatas(line, lineWriter, lineidxWriter);
                        LorroTroREntrySaver saver = new LorroTroREntrySaver(rect, WellKnownType.Line, indexLine, lables, colScaleRange);
                        indexLine++;
                        savers.Add(saver);
                    }
                }
                else if (featureShaper.GetWellKnownType() == WellKnownType.Multiline)
                {
                    var Lines = ShapeSplitter.SplitPolyline(featureShaper as MultilineShape, ratio);
                    foreach (LineShape l in Lines.Lines)
                    {
                        LineShape line = l as LineShape;
                        RectangleShape rect = line.GetBoundingBox();
                        WriteLineDatas(line, lineWriter, lineidxWriter);
                        LorroTroREntrySaver saver = new LorroTroREntrySaver(rect, WellKnownType.Line, indexLine, lables, colScaleRange);
                        indexLine++;
                        savers.Add(saver);
                    }
                }
                else if (featureShaper.GetWellKnownType() == WellKnownType.Polygon)
                {
                    PolygonShape polygon = featureShaper as PolygonShape;
                    // The polygon is clipped against a grid of ratio-sized cells over its bounding
                    // box. A cell that yields null is skipped, and one cell can yield several
                    // polygon pieces.
                    Collection<RectangleShape> cells = GetCells(polygon.GetBoundingBox(), ratio);
                    foreach (RectangleShape cell in cells)
                    {
                        RectangleShape item = cell as RectangleShape;
                        MultipolygonShape res = polygon.GetIntersection(item);
                        if (res == null)
                            continue;
                        foreach (PolygonShape pol in res.Polygons)
                        {
                            PolygonShape resPoly = pol as PolygonShape;
                            RectangleShape rect = resPoly.GetBoundingBox();
                            WriteShapeDatas(resPoly , polyWriter, polyidxWriter);
                            LorroTroREntrySaver saver = new LorroTroREntrySaver(rect, WellKnownType.Polygon, indexPolygon, lables, colScaleRange);
                            indexPolygon++;
                            savers.Add(saver);
                        }
                    }
                }
                else if (featureShaper.GetWellKnownType() == WellKnownType.Multipolygon)
                {
                    MultipolygonShape polygon = featureShaper as MultipolygonShape;
                    Collection<RectangleShape> cells = GetCells(polygon.GetBoundingBox(), ratio);
                    List<PolygonShape> polygonList = new List<PolygonShape>();
                    foreach (RectangleShape cell in cells)
                    {
                        RectangleShape item = cell as RectangleShape;
                        MultipolygonShape res = null;
                        // Unlike the single-polygon branch, a failed intersection here is
                        // swallowed and that cell is skipped.
                        try
                        {
                            res = polygon.GetIntersection(item);
                        }
                        catch
                        {
                            continue;
                        }

                        if (res == null)
                            continue;
                        polygonList.AddRange( res.Polygons) ;
                    }

                    // The piece with the largest area keeps the full label text.
                    int maxIndex = GetMaxAreaIndex(polygonList);
                    int indexInPolygonList = 0;
                    foreach (PolygonShape pol in polygonList)
                    {
                        PolygonShape resPoly = pol as PolygonShape;
                        RectangleShape rect = resPoly.GetBoundingBox();
                        WriteShapeDatas( resPoly , polyWriter, polyidxWriter);
                        string labelInMultiPolygon=lables;
                        // For every other piece, each character except "|" that appears in lables
                        // is removed, leaving only separators. For example, "Oak|7|" becomes "||".
                        // The last character is "|" whenever lables is non-empty, so stopping one
                        // short loses nothing.
                        for (int j=0;j<lables.Length-1;j++)
                        {
                            string str = lables.Substring(j,1);
                            if(str!="|")
                            {
                                labelInMultiPolygon = labelInMultiPolygon.Replace(str,"");
                            }
                        }
                        if (indexInPolygonList == maxIndex)
                        {
                            labelInMultiPolygon = lables;
                        }
                        LorroTroREntrySaver saver = new LorroTroREntrySaver(rect, WellKnownType.Polygon, indexPolygon, labelInMultiPolygon, colScaleRange);
                        savers.Add(saver);
                        indexPolygon++;
                        indexInPolygonList++;
                    }
                }
            }
            // Closing the writers also closes their file streams, so buffered data reaches disk
            // before any Read*Datas call opens the files.
            pointidxWriter.Close();
            pointWriter.Close();
            lineidxWriter.Close();
            lineWriter.Close();
            polyidxWriter.Close();
            polyWriter.Close();
            InsertToRtree(savers);
        }

        /// <summary>
        /// Returns the first index with the strictly largest area. An empty list, or all areas
        /// zero, gives 0. Coordinates are measured as decimal degrees, with areas in square meters.
        /// </summary>
        private static int GetMaxAreaIndex(IEnumerable<PolygonShape> polygons)
        {
            int maxIndex = 0;
            double maxArea = 0;
            List<PolygonShape> polygonsInList = new List<PolygonShape>(polygons);
            double[] areas = new double[polygonsInList.Count];
            for(int i=0;i<polygonsInList.Count;i++)
            {
                areas[i] = polygonsInList[i].GetArea(GeographyUnit.DecimalDegree, AreaUnit.SquareMeters);
            }
            for (int i = 0; i < areas.Length; i++)
            {
                if (areas[i] > maxArea)
                {
                    maxArea = areas[i];
                    maxIndex = i;
                }
            }
            return maxIndex;
        }

        /// <summary>
        /// Only the main reader of each pair is set to null, and that is the field Read*Datas
        /// checks. The next read therefore reopens both files and replaces the closed index reader.
        /// </summary>
        public void CloseReadStream()
        {
            if (pointReader != null)
            {
                pointReader.Close();
                pointidxReader.Close();
                pointReader = null;
            }
            if (lineReader != null)
            {
                lineidxReader.Close();
                lineReader.Close();
                lineReader = null;
            }
            if (polygonReader != null)
            {
                polygonidxReader.Close();
                polygonReader.Close();
                polygonReader = null;
            }
        }

        /// <summary>
        /// The index entry is the data file's length before writing, which is where this record
        /// starts. Every point record is then two doubles, 16 bytes.
        /// </summary>
        private static void WritePointDatas(PointShape pointShape, BinaryWriter shapeWriter, BinaryWriter idxWriter)
        {
            idxWriter.Write(shapeWriter.BaseStream.Length);
            shapeWriter.Write(pointShape.X);
            shapeWriter.Write(pointShape.Y);
        }

        private  PointShape ReadPointDatas(int index)
        {
            if (pointReader == null)
            {
                pointReader = new BinaryReader(new FileStream(lorroTroPath + ".point", FileMode.Open, FileAccess.Read));
                pointidxReader = new BinaryReader(new FileStream(lorroTroPath + ".pointidx", FileMode.Open, FileAccess.Read));
            }
            // A relative seek by index*8 minus the current position lands on absolute byte
            // index*8. For example, index 3 from position 16 seeks +8 to byte 24.
            pointidxReader.BaseStream.Seek((index) * 8 - pointidxReader.BaseStream.Position, SeekOrigin.Current);
            long pos = pointidxReader.ReadInt64();

            // The same relative trick moves the data reader to the absolute offset read from the
            // index.
            pointReader.BaseStream.Seek(pos - pointReader.BaseStream.Position, SeekOrigin.Current);

            double x = pointReader.ReadDouble();
            double y = pointReader.ReadDouble();
            PointShape resShp = new PointShape(x, y);
            return resShp;
        }

        /// <summary>
        /// A line record is an int32 vertex count followed by X,Y doubles. A 3-vertex line takes 4
        /// + 48 = 52 bytes.
        /// </summary>
        private static void WriteLineDatas(LineShape lineshape, BinaryWriter shapeWriter, BinaryWriter idxWriter)
        {
            idxWriter.Write(shapeWriter.BaseStream.Length);
            shapeWriter.Write(lineshape.Vertices.Count);
            for (int i = 0; i < lineshape.Vertices.Count; i++)
            {
                shapeWriter.Write(lineshape.Vertices[i].X);
                shapeWriter.Write(lineshape.Vertices[i].Y);
            }
        }

        private LineShape ReadLineDatas(int index)
        {
            if (lineReader == null)
            {
                lineReader = new BinaryReader(new FileStream(lorroTroPath + ".line", FileMode.Open, FileAccess.Read));
                lineidxReader = new BinaryReader(new FileStream(lorroTroPath + ".lineidx", FileMode.Open, FileAccess.Read));
            }
            lineidxReader.BaseStream.Seek((index) * 8 - lineidxReader.BaseStream.Position, SeekOrigin.Current);
            long pos = lineidxReader.ReadInt64();

            lineReader.BaseStream.Seek(pos - lineReader.BaseStream.Position, SeekOrigin.Current);

            // Reads the fields in the order WriteLineDatas wrote them: count first, then X before
            // Y for each vertex.
            int length = lineReader.ReadInt32();
            Vertex[] ds = new Vertex[length];
            for (int i = 0; i < length; i++)
            {
                double x = lineReader.ReadDouble();
                double y = lineReader.ReadDouble();
                ds[i] = new Vertex(x, y);
            }
            LineShape resLine = new LineShape(ds);
            return resLine;
        }

        /// <summary>
        /// A polygon record is the outer ring's count and vertices, then the inner ring count, then
        /// each ring's count and vertices. ReadShapeDatas must read in exactly this order.
        /// </summary>
        private static void WriteShapeDatas(PolygonShape polygon, BinaryWriter shapeWriter, BinaryWriter idxWriter)
        {
            idxWriter.Write(shapeWriter.BaseStream.Length);
            shapeWriter.Write(polygon.OuterRing.Vertices.Count);
            for (int i = 0; i < polygon.OuterRing.Vertices.Count; i++)
            {
                shapeWriter.Write(polygon.OuterRing.Vertices[i].X);
                shapeWriter.Write(polygon.OuterRing.Vertices[i].Y);
            }

            shapeWriter.Write(polygon.InnerRings.Count);
            for (int j = 0; j < polygon.InnerRings.Count; j++)
            {
                shapeWriter.Write(polygon.InnerRings[j].Vertices.Count);
                for (int p = 0; p < polygon.InnerRings[j].Vertices.Count; p++)
                {
                    shapeWriter.Write(polygon.InnerRings[j].Vertices[p].X);
                    shapeWriter.Write(polygon.InnerRings[j].Vertices[p].Y);
                }
            }
        }

        private PolygonShape ReadShapeDatas(int index)
        {
            if (polygonReader == null)
            {
                polygonReader = new BinaryReader(new FileStream(lorroTroPath + ".shape", FileMode.Open, FileAccess.Read));
                polygonidxReader = new BinaryReader(new FileStream(lorroTroPath + ".shapeidx", FileMode.Open, FileAccess.Read));
            }
            polygonidxReader.BaseStream.Seek((index) * 8 - polygonidxReader.BaseStream.Position, SeekOrigin.Current);
            long pos = polygonidxReader.ReadInt64();

            polygonReader.BaseStream.Seek(pos - polygonReader.BaseStream.Position, SeekOrigin.Current);
            int length = polygonReader.ReadInt32();
            Vertex[] dsOut = new Vertex[length];
            for (int i = 0; i < length; i++)
            {
                double x = polygonReader.ReadDouble();
                double y = polygonReader.ReadDouble();
                dsOut[i] = new Vertex(x, y);
            }

            // The outer ring is built before the inner ring count is read, matching the write
            // order.
            RingShape ringsOut = new RingShape(dsOut);
            int ringCount = polygonReader.ReadInt32();
            RingShape[] rings = new RingShape[ringCount];
            for (int i = 0; i < ringCount; i++)
            {
                int vectorCount = polygonReader.ReadInt32();
                Vertex[] ds = new Vertex[vectorCount];
                for (int j = 0; j < vectorCount; j++)
                {
                    double x1 = polygonReader.ReadDouble();
                    double y1 = polygonReader.ReadDouble();
                    ds[j] = new Vertex(x1, y1);
                }
                rings[i] = new RingShape(ds);
            }

            PolygonShape polygon = new PolygonShape(ringsOut, rings);
            return polygon;
        }

        /// <summary>
        /// Before insertion, the tree's Max is raised to ceil(rTreeMaxNode * pieces / 65536) when
        /// that is larger. For example, 16 and 10000 pieces give ceil(2.44) = 3.
        /// </summary>
        private void InsertToRtree(List<LorroTroREntrySaver> savers)
        {
            int leafNodeCount = savers.Count;
            int parentNodeCount = (int)Math.Ceiling((double)rTreeMaxNode * leafNodeCount / (1 << 16));
            if (parentNodeCount > createrRtree.Max)
            {
                createrRtree.SetMax(parentNodeCount);
            }
            int i = 0;
            foreach (LorroTroREntrySaver saver in savers)
            {
                i++;
                createrRtree.Insert(saver);
            }
        }

        /// <summary>
        /// Lays ratio-sized cells from the box's lower-left corner, columns outer and rows inner.
        /// The last column or row can stick out past the box: x from 0 to 250 with ratio 100 gives
        /// columns at 0, 100 and 200. ratio must be positive for the loops to end.
        /// </summary>
        private static Collection<RectangleShape> GetCells(RectangleShape totalBoundingBox, double ratio)
        {
            double minX = totalBoundingBox.UpperLeftPoint.X;
            double maxX = totalBoundingBox.LowerRightPoint.X;
            double minY = totalBoundingBox.LowerRightPoint.Y;
            double maxY = totalBoundingBox.UpperLeftPoint.Y;
            Collection<RectangleShape> resultCollection = new Collection<RectangleShape>();
            for (double x = minX; x < maxX; x += ratio)
            {
                for (double y = minY; y < maxY; y += ratio)
                {
                    resultCollection.Add(CreateRectangleShape(x, y, ratio, ratio));
                }
            }
            return resultCollection;
        }

        /// <summary>
        /// Converts a minimum corner and size into the upper-left, lower-right order the
        /// RectangleShape constructor takes.
        /// </summary>
        private static RectangleShape CreateRectangleShape(double minX, double minY, double width, double height)
        {
            return new RectangleShape(minX, minY + height, minX + width, minY);
        }
    }
}
