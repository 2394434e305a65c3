using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class SerializationTests
    {
        private const BindingFlags AllInstanceMembers = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static string ToXml(object value, GeoObjectModelerDefaultValueMode mode = GeoObjectModelerDefaultValueMode.ExcludeDefaultValues)
        {
            GeoObjectModel model = new GeoObjectModeler().CreateModel(value, GeoObjectModelerMemberTypes.Fields, AllInstanceMembers, mode);
            MemoryStream stream = new MemoryStream();
            new XmlGeoSerializationFormatter().Save(model, stream);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static object FromXml(string xml)
        {
            GeoObjectModel model = new XmlGeoSerializationFormatter().Load(new MemoryStream(Encoding.UTF8.GetBytes(xml.TrimStart('\uFEFF'))));
            return new GeoObjectModeler().CreateObject(model);
        }

        /// <summary>
        /// The hash codes that tie references together are new Guids on every save: numbered in
        /// order of first appearance, two saves of equal graphs read the same.
        /// </summary>
        private static string NumberHashCodes(string xml)
        {
            Dictionary<string, int> numbers = new Dictionary<string, int>();
            return Regex.Replace(xml, "hashCode=\"([^\"]*)\"", match =>
            {
                if (!numbers.ContainsKey(match.Groups[1].Value))
                {
                    numbers.Add(match.Groups[1].Value, numbers.Count);
                }
                return "hashCode=\"" + numbers[match.Groups[1].Value] + "\"";
            });
        }

        private static Bitmap Draw(Layer layer, RectangleShape extent)
        {
            return LayerDrawing.Draw(64, 64, extent, GeographyUnit.Meter, layer);
        }

        [Fact]
        public void LayerWithItsStylesIsSavedToXmlAndReadBackEqual()
        {
            InMemoryFeatureLayer layer = new InMemoryFeatureLayer();
            layer.Name = "Parcels";
            layer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = new AreaStyle(new GeoPen(GeoColor.StandardColors.Black, 2), new GeoSolidBrush(GeoColor.FromArgb(255, 0, 160, 0)));
            layer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Square, new GeoSolidBrush(GeoColor.StandardColors.Red), 6);
            layer.ZoomLevelSet.ZoomLevel01.DefaultTextStyle = new TextStyle("name", new GeoFont("Arial", 9), new GeoSolidBrush(GeoColor.StandardColors.Black));
            layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            layer.InternalFeatures.Add("parcel", new Feature(new RectangleShape(10, 60, 50, 20).ToPolygon()));
            Feature well = new Feature(new PointShape(75, 75));
            well.ColumnValues.Add("name", "Well");
            layer.InternalFeatures.Add("well", well);

            string xml = ToXml(layer);
            InMemoryFeatureLayer back = (InMemoryFeatureLayer)FromXml(xml);

            Assert.Equal(NumberHashCodes(xml), NumberHashCodes(ToXml(back)));
            Assert.Equal("Parcels", back.Name);
            Assert.Equal("Well", back.InternalFeatures["well"].ColumnValues["name"]);
            // The layer's query tools point at the layer itself (a circular reference), read back
            // as the new layer.
            back.Open();
            Assert.Equal(2, back.QueryTools.GetCount());

            RectangleShape extent = new RectangleShape(0, 100, 100, 0);
            Bitmap expected = Draw(layer, extent);
            Bitmap actual = Draw(back, extent);
            Assert.Equal(Color.FromArgb(0, 160, 0).ToArgb(), actual.GetPixel(19, 32).ToArgb());
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    Assert.Equal(expected.GetPixel(x, y), actual.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void CSharpCodeIsGeneratedForAZoomLevelAndItsStyles()
        {
            ZoomLevel zoomLevel = new ZoomLevel();
            zoomLevel.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level05;
            TextStyle names = new TextStyle("name", new GeoFont("Arial", 9), new GeoSolidBrush(GeoColor.StandardColors.Black));
            names.XOffsetInPixel = 4;
            zoomLevel.CustomStyles.Add(names);
            zoomLevel.CustomStyles.Add(new TextStyle("code", new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Black)));
            GeoObjectModel model = new GeoObjectModeler().CreateModel(zoomLevel, GeoObjectModelerMemberTypes.Properties, BindingFlags.Instance | BindingFlags.Public, GeoObjectModelerDefaultValueMode.ExcludeDefaultValues);

            MemoryStream stream = new MemoryStream();
            new CSharpGeoCodeFormatter().Save(model, stream);

            // A new TextStyle already has the second style's font and brush, so only its column
            // is set; CustomStyles has no setter, so the styles are added to it in place.
            Assert.Equal(string.Join(Environment.NewLine,
                "ZoomLevel zoomLevel = new ZoomLevel();",
                "TextStyle textStyle = new TextStyle();",
                "textStyle.TextColumnName = @\"name\";",
                "textStyle.Font.FontName = @\"Arial\";",
                "textStyle.Font.Size = 9.00000000000000000000E+000;",
                "textStyle.Font.Style = DrawingFontStyles.Regular;",
                "textStyle.XOffsetInPixel = 4.00000000000000000000E+000;",
                "zoomLevel.CustomStyles.Add(textStyle);",
                "TextStyle textStyle1 = new TextStyle();",
                "textStyle1.TextColumnName = @\"code\";",
                "zoomLevel.CustomStyles.Add(textStyle1);",
                "zoomLevel.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level05;",
                ""), Encoding.ASCII.GetString(stream.ToArray()));
        }

        [Fact]
        public void CSharpCodeGivesASettableSequenceItsOwnVariable()
        {
            Labels labels = new Labels();
            labels.Styles.Add(new TextStyle("код \"a\"", new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Black)));
            GeoObjectModel model = new GeoObjectModeler().CreateModel(labels, GeoObjectModelerMemberTypes.Properties, BindingFlags.Instance | BindingFlags.Public, GeoObjectModelerDefaultValueMode.ExcludeDefaultValues);

            MemoryStream stream = new MemoryStream();
            new CSharpGeoCodeFormatter().Save(model, stream);

            Assert.Equal(string.Join(Environment.NewLine,
                "Labels labels = new Labels();",
                "Collection<TextStyle> styles = new Collection<TextStyle>();",
                "TextStyle textStyle = new TextStyle();",
                "textStyle.TextColumnName = @\"код \"\"a\"\"\";",
                "styles.Add(textStyle);",
                "labels.Styles = styles;",
                ""), Encoding.UTF8.GetString(stream.ToArray()));

            // Saved with default values included, the empty list is still declared and assigned.
            stream = new MemoryStream();
            new CSharpGeoCodeFormatter().Save(new GeoObjectModeler().CreateModel(new Labels(), GeoObjectModelerMemberTypes.Properties, BindingFlags.Instance | BindingFlags.Public, GeoObjectModelerDefaultValueMode.IncludeDefaultValues), stream);
            Assert.Equal(string.Join(Environment.NewLine,
                "Labels labels = new Labels();",
                "Collection<TextStyle> styles = new Collection<TextStyle>();",
                "labels.Styles = styles;",
                ""), Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Serializable]
        public class Sample
        {
            public int[,] Grid;
            public string[] Names;
            public object[] Items;
            public Dictionary<string, int> Counts;
            public List<int> First;
            public List<int> Second;
            public Sample Self;
            public int Untouched = 7;
            public List<int> Preset = new List<int> { 1, 2 };
            public IntPtr Handle;
            [NonSerialized]
            public string Scratch;
            public bool Restored;
            public object Other;

            [OnGeodeserialized]
            private void AfterReading()
            {
                Restored = true;
            }
        }

        public class Unmarked
        {
        }

        [Fact]
        public void GraphRulesArraysDictionariesSharedAndCircularReferencesDefaultsAndSkippedFields()
        {
            Sample sample = new Sample { Grid = new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, Counts = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, First = new List<int> { 9 }, Scratch = "not kept", Preset = new List<int> { 1 }, Handle = new IntPtr(1L << 40), Names = new[] { "a", null, "c" }, Items = new object[] { new List<int> { 3 } } };
            sample.Second = sample.First;
            sample.Self = sample;

            string xml = ToXml(sample);
            Sample back = (Sample)FromXml(xml);

            Assert.Equal(sample.Grid, back.Grid);
            Assert.Equal(sample.Names, back.Names);
            Assert.Equal(sample.Items, back.Items);
            Assert.Equal(sample.Counts, back.Counts);
            Assert.Same(back.First, back.Second);
            Assert.Equal(new[] { 9 }, back.First);
            Assert.Same(back, back.Self);
            Assert.Null(back.Scratch);
            Assert.True(back.Restored);
            // A field holding what a new instance holds is left out unless defaults are included.
            Assert.DoesNotContain("<Untouched>", xml);
            Assert.Equal(7, back.Untouched);
            Assert.Equal(new[] { 1 }, back.Preset);
            Assert.Equal(new IntPtr(1L << 40), back.Handle);
            Assert.Contains("<Untouched>7</Untouched>", ToXml(sample, GeoObjectModelerDefaultValueMode.IncludeDefaultValues));

            Assert.Contains("is not marked as serializable", Assert.Throws<Exception>(() => ToXml(new Unmarked())).Message);
            sample.Other = new Unmarked();
            Assert.Contains("Unmarked is not marked as serializable", Assert.Throws<Exception>(() => ToXml(sample)).Message);
        }
    }

    [Serializable]
    public class Labels
    {
        public Collection<TextStyle> Styles { get; set; } = new Collection<TextStyle>();
    }
}
