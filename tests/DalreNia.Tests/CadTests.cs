using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class CadTests
    {
        /// <summary>
        /// A DXF drawing: a line on layer Roads (red, colour by layer), a closed polyline square of its
        /// own colour green on layer Parcels (blue), a magenta point and a circle (which the
        /// stand-in CAD helper skips).
        /// </summary>
        private const string Drawing =
            "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n" +
            "0\nLAYER\n2\nRoads\n70\n0\n62\n1\n0\nLAYER\n2\nParcels\n70\n0\n62\n5\n0\nENDTAB\n0\nENDSEC\n" +
            "0\nSECTION\n2\nENTITIES\n" +
            "0\nLINE\n5\n1A\n8\nRoads\n10\n10.0\n20\n80.0\n11\n90.0\n21\n80.0\n" +
            "0\nLWPOLYLINE\n5\n1B\n8\nParcels\n62\n3\n90\n4\n70\n1\n10\n20.0\n20\n20.0\n10\n50.0\n20\n20.0\n10\n50.0\n20\n50.0\n10\n20.0\n20\n50.0\n" +
            "0\nPOINT\n5\n1C\n8\n0\n62\n6\n10\n75.0\n20\n40.0\n" +
            "0\nCIRCLE\n5\n1D\n8\n0\n10\n80.0\n20\n20.0\n40\n5.0\n" +
            "0\nENDSEC\n0\nEOF\n";

        private static Bitmap Draw(Layer layer)
        {
            return LayerDrawing.Draw(100, 100, new RectangleShape(0, 100, 100, 0), GeographyUnit.Meter, layer);
        }

        private static Collection<Feature> ReadFeatures(string path)
        {
            CadFeatureLayer layer = new CadFeatureLayer(path);
            layer.Open();
            return layer.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
        }

        [Fact]
        public void CadLayerDrawsItsFeaturesWithTheirOwnStylesOrWithItsZoomLevels()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cad-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "site.dxf");
            File.WriteAllText(path, Drawing);
            // Where CadFeatureSource looks for its helper: the first of its folders (001's own,
            // written with a backslash after it, which on Linux is part of the file name).
            string helper = UnmanagedAssembliesHelper.GetAllPossibleFolders()[0] + (IntPtr.Size == 4 ? @"CadX86\CadDumperX86.dll" : @"CadX64\CadDumperX64.dll");
            File.Delete(helper);
            try
            {
                Assert.Equal(ExceptionDescription.CadDllNotExists, Assert.Throws<ArgumentException>(() => ReadFeatures(path)).Message);
                Directory.CreateDirectory(Path.GetDirectoryName(helper));
                File.Copy(typeof(CadDumper.CadDumper).Assembly.Location, helper);

                CadFeatureLayer layer = new CadFeatureLayer(path);
                Bitmap own = Draw(layer);
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), own.GetPixel(50, 20).ToArgb());
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), own.GetPixel(20, 65).ToArgb());
                Assert.Equal(0, own.GetPixel(35, 65).A);
                Assert.Equal(Color.FromArgb(255, 0, 255).ToArgb(), own.GetPixel(75, 60).ToArgb());
                Assert.Equal(3, layer.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns).Count);

                // Standard styling draws them through the layer's zoom levels instead.
                CadFeatureLayer standard = new CadFeatureLayer(path, CadStylingType.StandardStyling);
                standard.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = new LineStyle(new GeoPen(GeoColor.FromArgb(255, 0, 0, 0), 2));
                standard.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                Bitmap standardBitmap = Draw(standard);
                Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), standardBitmap.GetPixel(50, 20).ToArgb());
                Assert.Equal(0, standardBitmap.GetPixel(20, 65).A);

                Assert.Throws<FileNotFoundException>(() => ReadFeatures(Path.Combine(folder, "missing.dxf")));
            }
            finally
            {
                File.Delete(helper);
                Directory.Delete(folder, true);
            }
        }
    }
}
