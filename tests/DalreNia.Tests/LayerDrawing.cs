using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using DalreNia.CalteTo.Core;

namespace DalreNia.Tests
{
    /// <summary>
    /// Draws layers the way a map does, for the tests of what they draw: each layer is opened,
    /// then drawn over the extent onto a new bitmap, with one collection for the labels of all.
    /// </summary>
    internal static class LayerDrawing
    {
        internal static Bitmap Draw(int width, int height, RectangleShape extent, GeographyUnit unit, params Layer[] layers)
        {
            return Draw(width, height, extent, unit, new Collection<SimpleCandidate>(), layers);
        }

        internal static Bitmap Draw(int width, int height, RectangleShape extent, GeographyUnit unit, Collection<SimpleCandidate> labels, params Layer[] layers)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(bitmap, extent, unit);
            foreach (Layer layer in layers)
            {
                layer.Open();
                layer.Draw(canvas, labels);
            }
            canvas.EndDrawing();
            return bitmap;
        }
    }
}
