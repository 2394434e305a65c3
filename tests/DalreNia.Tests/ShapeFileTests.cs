using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ShapeFileTests
    {
        [Fact]
        public void ScratchRtree()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string idx = Path.Combine(dir, "a.idx");
            RtreeSpatialIndex.CreatePointSpatialIndex(idx, RtreeSpatialIndexPageSize.FourKilobytes, RtreeSpatialIndexDataFormat.Float);
            var index = new RtreeSpatialIndex(idx, RtreeSpatialIndexReadWriteMode.ReadWrite);
            index.Open();
            Assert.True(index.HasIdx);
            for (int i = 0; i < 1000; i++)
            {
                index.Add(new PointShape(i % 40, i / 40) { Id = i.ToString() });
            }
            Assert.Equal(1000, index.GetFeatureCount());
            var ids = index.GetFeatureIdsIntersectingBoundingBox(new RectangleShape(0.5, 2.5, 2.5, 0.5));
            Assert.Equal(new[] { "41", "42", "81", "82" }, ids.OrderBy(s => s).ToArray());
            index.Delete(new PointShape(1, 1) { Id = "41" });
            ids = index.GetFeatureIdsIntersectingBoundingBox(new RectangleShape(0.5, 2.5, 2.5, 0.5));
            Assert.Equal(new[] { "42", "81", "82" }, ids.OrderBy(s => s).ToArray());
            Assert.True(index.GetRoot().Check());
            index.Close();

            string idx2 = Path.Combine(dir, "b.idx");
            RtreeSpatialIndex.CreateRectangleSpatialIndex(idx2, RtreeSpatialIndexPageSize.FourKilobytes, RtreeSpatialIndexDataFormat.Double);
            index = new RtreeSpatialIndex(idx2, RtreeSpatialIndexReadWriteMode.ReadWrite);
            index.Open();
            var rnd = new Random(1);
            var boxes = new System.Collections.Generic.List<RectangleShape>();
            for (int i = 0; i < 3000; i++)
            {
                double x = rnd.NextDouble() * 1000, y = rnd.NextDouble() * 1000;
                var r = new RectangleShape(x, y + rnd.NextDouble() * 10, x + rnd.NextDouble() * 10, y) { Id = i.ToString() };
                boxes.Add(r);
                index.Add(r);
            }
            index.Close();
            index = new RtreeSpatialIndex(idx2, RtreeSpatialIndexReadWriteMode.ReadOnly);
            index.Open();
            var q = new RectangleShape(100, 600, 400, 300);
            var expected = boxes.Select((b, i) => new { b, i }).Where(t => !(t.b.LowerRightPoint.X < 100 || t.b.UpperLeftPoint.X > 400 || t.b.UpperLeftPoint.Y < 300 || t.b.LowerRightPoint.Y > 600)).Select(t => t.i.ToString()).OrderBy(s => s).ToArray();
            Assert.Equal(expected, index.GetFeatureIdsIntersectingBoundingBox(q).OrderBy(s => s).ToArray());
            var within = boxes.Select((b, i) => new { b, i }).Where(t => t.b.UpperLeftPoint.X >= 100 && t.b.LowerRightPoint.X <= 400 && t.b.LowerRightPoint.Y >= 300 && t.b.UpperLeftPoint.Y <= 600).Select(t => t.i.ToString()).OrderBy(s => s).ToArray();
            Assert.Equal(within, index.GetFeatureIdsWithinBoundingBox(q).OrderBy(s => s).ToArray());
            Assert.True(index.GetRoot().Check());
            index.Close();
            Directory.Delete(dir, true);
        }
    }
}
