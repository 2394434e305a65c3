/*
 * Converts the features read by FeatureReader into one packed output file through a fixed
 * sequence. The reader builds a spatial tree, and ShifterRTree splits it into subfiles made of
 * subdivisions. For each subfile the class writes RGN, TRE and LBL data into three temporary
 * files. The header writer then copies a header and all the temporary files into the output, which
 * is finally reopened to get its own spatial index. The Build methods share state through fields
 * that Transform sets, so they work only in the order Transform calls them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    internal class Transformer
    {
        private LorroTroHeaderWriter headerWriter;

        private List<LorroTroRGNWriter> rgnWriters;

        private List<LorroTroTREWriter> treWriters;

        private List<LorroTroLabelWriter> lblWriters;

        private FeatureReader shpReader;

        private ShifterRTree RTreeSub;

        private CreaterRTree Rtree;

        private ShiftLBL shiftLBL;

        /// <summary>
        /// Transform and BuildLorroTro set these paths before each use. BuildRGN, BuildTRE and
        /// BuildLBL open whatever path the fields hold at that moment.
        /// </summary>
        private string RGNTempPath;

        private string TRETempPath;

        private string LBLTempPath;

        private string lorroTroFilePathName;

        private int accuray;

        private LorroTroParameters lorroTroParameters;

        private Parameter parameter;

        private double extentWidthLimitation;

        private TinyGeoFileType tinyGeoFileType;

        /// <summary>
        /// Only copies settings, and no file is touched until Transform. The Parameter defaults
        /// (0.95, 3, 10) are used, not values from lorroTroParameters.
        /// </summary>
        public Transformer(LorroTroParameters lorroTroParameters, string lorroTroFilePathName)
        {
            this.lorroTroParameters = lorroTroParameters;
            this.lorroTroFilePathName = lorroTroFilePathName;
            accuray = lorroTroParameters.Accuray;
            parameter = new Parameter();
            this.extentWidthLimitation = lorroTroParameters.ExtentWidthLimitation;
        }

        public void Transform()
        {
            // The header writer is created on the final output path first and is not closed until
            // BuildLorroTro.
            headerWriter = new LorroTroHeaderWriter(lorroTroFilePathName);
            shpReader = new FeatureReader(lorroTroParameters, parameter, lorroTroFilePathName, 15, this.extentWidthLimitation);
            Rtree = shpReader.BuildRTree();
            tinyGeoFileType = shpReader.TinyGeoFileType;
            RTreeSub = new ShifterRTree(parameter.SubdivisionBaseNumber);
            RTreeSub.Shift(Rtree, accuray);
            // After Shift, later steps use only the subdivided copies in RTreeSub. The source tree
            // is emptied here, so nothing after this line may read from Rtree.
            Rtree.RTree.Clear();
            rgnWriters = new List<LorroTroRGNWriter>();
            treWriters = new List<LorroTroTREWriter>();
            lblWriters = new List<LorroTroLabelWriter>();
            for (int i = 0; i < RTreeSub.SubFiles.Count; i++)
            {
                // Temp names are the output path plus a suffix and the index. For example,
                // "map.lorrotro" and index 2 give "map.lorrotroTpa2". BuildLorroTro rebuilds the same names,
                // so the two must stay in sync.
                RGNTempPath = lorroTroFilePathName + "Tpa" + i.ToString();
                TRETempPath = lorroTroFilePathName + "Tpb" + i.ToString();
                LBLTempPath = lorroTroFilePathName + "Tpc" + i.ToString();
                shiftLBL = new ShiftLBL();
                // Each subfile gets a fresh ShiftLBL loaded with its own label data, so label
                // dictionaries never mix between subfiles.
                shiftLBL.SetLBLData(RTreeSub.SubFilesLBLDatas[i], lorroTroParameters.Encoding);
                // BuildRGN must run before BuildTRE, because BuildTRE reads rgnWriters[i], and the
                // list index equals i only because each call adds exactly one writer in subfile
                // order. BuildLBL runs last and writes shiftLBL as the RGN shifts left it.
                BuildRGN(i);
                BuildTRE(i);
                BuildLBL();
            }
            // This second pass starts only after every subfile's writers have been built and
            // closed. With 3 subfiles it makes 9 AddLastBytes calls.
            for (int i = 0; i < RTreeSub.SubFiles.Count; i++)
            {
                rgnWriters[i].AddLastBytes();
                treWriters[i].AddLastBytes();
                lblWriters[i].AddLastBytes();
            }
            BuildLorroTro();
            // The feature reader is not used after BuildLorroTro, so these side files next to the
            // output are removed here.
            File.Delete(lorroTroFilePathName + ".point");
            // File.Delete does not throw when a file is absent, so a side file that was never
            // created is simply skipped.
            File.Delete(lorroTroFilePathName + ".pointidx");
            File.Delete(lorroTroFilePathName + ".line");
            File.Delete(lorroTroFilePathName + ".lineidx");
            File.Delete(lorroTroFilePathName + ".shapeidx");
            File.Delete(lorroTroFilePathName + ".shape");
            // The file is reopened only after BuildLorroTro has closed the header writer, so the
            // spatial index is built over the finished content.
            LorroTroFile lorrotro = new LorroTroFile(this.lorroTroFilePathName);
            lorrotro.CreateRtree();
            lorrotro.Close();
        }

        public void BuildRGN(int count)
        {
            LorroTroRGNWriter rgnWriter = new LorroTroRGNWriter(RGNTempPath);
            rgnWriter.WriteHeader();
            
            // Each subdivision is framed by StartOneSubdivision and EndOneSubdivision and written
            // as points, then polylines, then polygons. BuildTRE later reads one RGNOffsets and
            // one ObjType entry per subdivision index from this writer.
            for (int i = 0; i < RTreeSub.SubFiles[count].Count; i++)
            {
                rgnWriter.StartOneSubdivision();
                ShifterRGNPoint shifterRGNPoint = new ShifterRGNPoint(this.extentWidthLimitation);
                 for (int j = 0; j < RTreeSub.SubFiles[count][i].IndexPoints.Count; j++)
                {
                    ShpPoint point = shpReader.ReadPoint(RTreeSub.SubFiles[count][i].IndexPoints[j]);
                    shifterRGNPoint.Points.Add(point);
                }

                // ShiftOnePoint is called once per collected point without the loop index, and
                // only a true result is written, so a subdivision can write fewer points than it
                // read.
                for (int j = 0; j < shifterRGNPoint.Points.Count; j++)
                {
                    if (shifterRGNPoint.ShiftOnePoint(RTreeSub.SubFiles[count][i].LongitudeCenterReal, RTreeSub.SubFiles[count][i].LatitudeCenterReal, RTreeSub.SubFiles[count][i].Accuracy, shiftLBL.LBLDictionary))
                    {
                        rgnWriter.WritePoint(shifterRGNPoint);
                    }
                }
                // One shifter is reused for every polyline. Points, Lable and LorroTroObjectType are
                // overwritten before each Shift, so no value carries over from the previous line.
                ShifterRGNPolyLine shifterRGNPolyLine = new ShifterRGNPolyLine(this.extentWidthLimitation);
                for (int j = 0; j < RTreeSub.SubFiles[count][i].Polylines.Count; j++)
                {
                    shifterRGNPolyLine.Points = shpReader.ReadLine(RTreeSub.SubFiles[count][i].Polylines[j]);
                    shifterRGNPolyLine.Lable = RTreeSub.SubFiles[count][i].Polylines[j].Lable;
                    shifterRGNPolyLine.LorroTroObjectType = RTreeSub.SubFiles[count][i].Polylines[j].LorroTroObjectType;
                    shifterRGNPolyLine.Shift(RTreeSub.SubFiles[count][i].LongitudeCenterReal, RTreeSub.SubFiles[count][i].LatitudeCenterReal, RTreeSub.SubFiles[count][i].Accuracy, shiftLBL.LBLDictionary);
                    rgnWriter.WritePolyline(shifterRGNPolyLine);
                }
                ShifterRGNPolyGon shifterRGNPlyGon = new ShifterRGNPolyGon(this.extentWidthLimitation);
                for (int j = 0; j < RTreeSub.SubFiles[count][i].Polygons.Count; j++)
                {
                    shifterRGNPlyGon.LorroTroObjectType = RTreeSub.SubFiles[count][i].Polygons[j].LorroTroObjectType;
                    shifterRGNPlyGon.Lable = RTreeSub.SubFiles[count][i].Polygons[j].Lable;
                    shifterRGNPlyGon.Points = shpReader.ReadPolygon(RTreeSub.SubFiles[count][i].Polygons[j]);
                    shifterRGNPlyGon.Shift(RTreeSub.SubFiles[count][i].LongitudeCenterReal, RTreeSub.SubFiles[count][i].LatitudeCenterReal, RTreeSub.SubFiles[count][i].Accuracy, shiftLBL.LBLDictionary);
                    rgnWriter.WritePolyGon(shifterRGNPlyGon);
                }
                rgnWriter.EndOneSubdivision();
            }
            // The reader's stream is closed once per subfile, after its last subdivision. The
            // writer joins rgnWriters only after Close, which keeps its index equal to the subfile
            // number.
            shpReader.CloseReadStream();
            rgnWriter.Close();
            this.rgnWriters.Add(rgnWriter);
        }

        public void BuildLBL()
        {
            LorroTroLabelWriter lblWriter = new LorroTroLabelWriter(LBLTempPath);
            lblWriter.WriteLBL(shiftLBL, this.lorroTroParameters.Encoding);
            lblWriter.Close();
            this.lblWriters.Add(lblWriter);
        }

        public void BuildTRE(int count)
        {
            LorroTroTREWriter treWriter = new LorroTroTREWriter(TRETempPath);
            ShifterTREHeader shifterTREHeader = new ShifterTREHeader(this.extentWidthLimitation);
            // The header takes this subfile's whole bounding box, its subdivision count and the
            // overall RTreeSub.Accuracy, not the per-subdivision accuracy used in BuildRGN.
            shifterTREHeader.Shift(RTreeSub.WholeBoxs[count]);
            treWriter.WriteHeader(shifterTREHeader, RTreeSub.SubFiles[count].Count, RTreeSub.Accuracy);
            ShifterTRESubdivision shifterTRESubdivision = new ShifterTRESubdivision(this.extentWidthLimitation);
            for (int i = 0; i < RTreeSub.SubFiles[count].Count; i++)
            {
                // Subdivision i gets the RGN offset and object type recorded for the same i, so
                // the TRE and RGN files list subdivisions in the same order.
                shifterTRESubdivision.Shift(rgnWriters[count].RGNOffsets[i], rgnWriters[count].ObjType[i], RTreeSub.SubFiles[count][i]);
                treWriter.WriteSubdivision(shifterTRESubdivision);
            }
            treWriter.EndSub();
            treWriter.Close();
            treWriters.Add(treWriter);
        }

        public void BuildLorroTro()
        {
            // The list holds three entries per subfile, named "SUB" plus the index, with Tpa, Tpb
            // and Tpc for RGN, TRE and LBL. For example, two subfiles give six entries: SUB0 Tpa,
            // SUB0 Tpb, SUB0 Tpc, then SUB1 Tpa and so on.
            List<ShifterLorroTroFAT> shifterLorroTroFATLists = new List<ShifterLorroTroFAT>();
            for (int i = 0; i < RTreeSub.SubFiles.Count; i++)
            {
                string fileNameTemp = "SUB" + i.ToString();
                ShifterLorroTroFAT shifterLorroTroFATRGN = new ShifterLorroTroFAT();
                ShifterLorroTroFAT shifterLorroTroFATTRE = new ShifterLorroTroFAT();
                ShifterLorroTroFAT shifterLorroTroFATLBL = new ShifterLorroTroFAT();
                shifterLorroTroFATRGN.Shift(new StringBuilder(fileNameTemp), "Tpa");
                shifterLorroTroFATTRE.Shift(new StringBuilder(fileNameTemp), "Tpb");
                shifterLorroTroFATLBL.Shift(new StringBuilder(fileNameTemp), "Tpc");
                shifterLorroTroFATLists.Add(shifterLorroTroFATRGN);
                shifterLorroTroFATLists.Add(shifterLorroTroFATTRE);
                shifterLorroTroFATLists.Add(shifterLorroTroFATLBL);
            }
            headerWriter.WriteHeader(shifterLorroTroFATLists, this.lorroTroParameters, this.extentWidthLimitation, this.tinyGeoFileType);
            // The temporary files are copied in the same order as the entries above (by subfile,
            // then RGN, TRE, LBL), so this loop and the one above must stay aligned.
            for (int i = 0; i < RTreeSub.SubFiles.Count; i++)
            {
                RGNTempPath = lorroTroFilePathName + "Tpa" + i.ToString();
                TRETempPath = lorroTroFilePathName + "Tpb" + i.ToString();
                LBLTempPath = lorroTroFilePathName + "Tpc" + i.ToString();
                headerWriter.WriteRGN(RGNTempPath);
                headerWriter.WriteTRE(TRETempPath);
                headerWriter.WriteLBL(LBLTempPath);
            }
            headerWriter.Close();
        }
    }
}
