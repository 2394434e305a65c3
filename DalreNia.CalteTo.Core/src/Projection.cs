using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Converts between the coordinate system data is stored in (internal) and the one it is shown
    /// in (external). A projection must be opened before it converts. Subclasses supply the
    /// conversion of coordinate arrays; points that fail among several come back as infinity.
    /// </summary>
    [Serializable]
    public abstract class Projection
    {
        // A deserialized projection starts closed, since its native or managed state is not kept.
        [NonSerialized]
        private bool isOpen;

        protected Projection()
        {
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public void Open()
        {
            if (!isOpen)
            {
                OpenCore();
                isOpen = true;
            }
        }

        public void Close()
        {
            if (isOpen)
            {
                CloseCore();
                isOpen = false;
            }
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// The unit of the internal system; it needs no Open.
        /// </summary>
        public GeographyUnit GetInternalGeographyUnit()
        {
            return GetInternalGeographyUnitCore();
        }

        protected abstract GeographyUnit GetInternalGeographyUnitCore();

        /// <summary>
        /// Converts the coordinates in place from the internal to the external system.
        /// </summary>
        protected abstract void ConvertToExternalProjectionCore(double[] x, double[] y);

        /// <summary>
        /// Converts the coordinates in place from the external to the internal system.
        /// </summary>
        protected abstract void ConvertToInternalProjectionCore(double[] x, double[] y);

        private void CheckIsOpen()
        {
            if (!isOpen)
            {
                throw new InvalidOperationException(ExceptionDescription.ProjectionIsNotOpen);
            }
        }

        private void Convert(double[] x, double[] y, bool toExternal)
        {
            CheckIsOpen();
            if (toExternal) ConvertToExternalProjectionCore(x, y);
            else ConvertToInternalProjectionCore(x, y);
        }

        /// <summary>
        /// A copy of the shape in the external system, with the same id and tag. A rectangle gives
        /// the rectangle around its converted outline.
        /// </summary>
        public BaseShape ConvertToExternalProjection(BaseShape baseShape)
        {
            return ConvertShape(baseShape, true);
        }

        public BaseShape ConvertToInternalProjection(BaseShape baseShape)
        {
            return ConvertShape(baseShape, false);
        }

        /// <summary>
        /// The rectangle around the converted outline of the rectangle (each side sampled at
        /// several points, since straight sides seldom stay straight); points that fail to convert
        /// are left out.
        /// </summary>
        public RectangleShape ConvertToExternalProjection(RectangleShape rectangle)
        {
            return ConvertRectangle(rectangle, true);
        }

        public RectangleShape ConvertToInternalProjection(RectangleShape rectangle)
        {
            return ConvertRectangle(rectangle, false);
        }

        /// <summary>
        /// A copy of the feature in the external system, with the same id, columns and tag.
        /// </summary>
        public Feature ConvertToExternalProjection(Feature feature)
        {
            return ConvertFeature(feature, true);
        }

        public Feature ConvertToInternalProjection(Feature feature)
        {
            return ConvertFeature(feature, false);
        }

        /// <summary>
        /// Converts the feature's own shape to the external system.
        /// </summary>
        public void UpdateToExternalProjection(Feature feature)
        {
            Validator.CheckParameterIsNotNull(feature, "feature");
            feature.SetWellKnownBinary(ConvertShape(feature.GetShape(), true).GetWellKnownBinary());
        }

        public void UpdateToInternalProjection(Feature feature)
        {
            Validator.CheckParameterIsNotNull(feature, "feature");
            feature.SetWellKnownBinary(ConvertShape(feature.GetShape(), false).GetWellKnownBinary());
        }

        /// <summary>
        /// The image reprojected into the external system, covering the converted extent.
        /// </summary>
        public RasterProjectionResult ConvertToExternalProjection(GeoImage image, RectangleShape imageExtent)
        {
            return ConvertToExternalProjection(image, imageExtent, null);
        }

        /// <summary>
        /// The image reprojected into the external system, covering targetExtent (an extent in the
        /// external system), or the converted image extent when it is null.
        /// </summary>
        public RasterProjectionResult ConvertToExternalProjection(GeoImage image, RectangleShape imageExtent, RectangleShape targetExtent)
        {
            Validator.CheckParameterIsNotNull(image, "image");
            Validator.CheckParameterIsNotNull(imageExtent, "imageExtent");
            CheckIsOpen();
            return ConvertToExternalProjectionCore(image, imageExtent, targetExtent);
        }

        /// <summary>
        /// Nearest-neighbour resampling: each pixel of the result, as large as the source, takes
        /// the source pixel under its centre converted back to the internal system; pixels outside
        /// the source stay transparent. The result is a PNG image.
        /// </summary>
        protected virtual RasterProjectionResult ConvertToExternalProjectionCore(GeoImage image, RectangleShape imageExtent, RectangleShape targetExtent)
        {
            RectangleShape resultExtent = targetExtent ?? ConvertToExternalProjection(imageExtent);
            using (Bitmap source = new Bitmap(image.GetImageStream()))
            using (Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
            {
                double sourceLeft = imageExtent.UpperLeftPoint.X;
                double sourceTop = imageExtent.UpperLeftPoint.Y;
                double sourceCellWidth = imageExtent.Width / source.Width;
                double sourceCellHeight = imageExtent.Height / source.Height;
                double cellWidth = resultExtent.Width / result.Width;
                double cellHeight = resultExtent.Height / result.Height;
                double[] x = new double[result.Width];
                double[] y = new double[result.Width];
                for (int row = 0; row < result.Height; row++)
                {
                    for (int column = 0; column < result.Width; column++)
                    {
                        x[column] = resultExtent.UpperLeftPoint.X + (column + 0.5) * cellWidth;
                        y[column] = resultExtent.UpperLeftPoint.Y - (row + 0.5) * cellHeight;
                    }
                    ConvertToInternalProjectionCore(x, y);
                    for (int column = 0; column < result.Width; column++)
                    {
                        double sourceColumn = (x[column] - sourceLeft) / sourceCellWidth;
                        double sourceRow = (sourceTop - y[column]) / sourceCellHeight;
                        if (sourceColumn >= 0 && sourceColumn < source.Width && sourceRow >= 0 && sourceRow < source.Height)
                        {
                            result.SetPixel(column, row, source.GetPixel((int)sourceColumn, (int)sourceRow));
                        }
                    }
                }
                MemoryStream stream = new MemoryStream();
                result.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                return new RasterProjectionResult(new GeoImage(stream), resultExtent);
            }
        }

        private BaseShape ConvertShape(BaseShape baseShape, bool toExternal)
        {
            Validator.CheckParameterIsNotNull(baseShape, "baseShape");
            RectangleShape rectangle = baseShape as RectangleShape;
            if (rectangle != null)
            {
                return ConvertRectangle(rectangle, toExternal);
            }

            BaseShape result = baseShape.CloneDeep();
            List<Vertex> vertices = new List<Vertex>();
            result.MapVertices(delegate(Vertex vertex)
            {
                vertices.Add(vertex);
                return vertex;
            });
            double[] x = new double[vertices.Count];
            double[] y = new double[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                x[i] = vertices[i].X;
                y[i] = vertices[i].Y;
            }
            Convert(x, y, toExternal);
            for (int i = 0; i < x.Length; i++)
            {
                if (double.IsInfinity(x[i]) || double.IsInfinity(y[i]) || double.IsNaN(x[i]) || double.IsNaN(y[i]))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The point ({0}, {1}) could not be converted.", vertices[i].X, vertices[i].Y), "baseShape");
                }
            }
            int index = 0;
            result.MapVertices(delegate(Vertex vertex)
            {
                Vertex converted = new Vertex(x[index], y[index]);
                index++;
                return converted;
            });
            return result;
        }

        private RectangleShape ConvertRectangle(RectangleShape rectangle, bool toExternal)
        {
            Validator.CheckParameterIsNotNull(rectangle, "rectangle");
            const int segments = 8;
            double left = rectangle.UpperLeftPoint.X;
            double top = rectangle.UpperLeftPoint.Y;
            double right = rectangle.LowerRightPoint.X;
            double bottom = rectangle.LowerRightPoint.Y;
            double[] x = new double[4 * segments];
            double[] y = new double[4 * segments];
            for (int i = 0; i < segments; i++)
            {
                double t = (double)i / segments;
                x[i] = left + (right - left) * t;
                y[i] = top;
                x[segments + i] = right;
                y[segments + i] = top + (bottom - top) * t;
                x[2 * segments + i] = right - (right - left) * t;
                y[2 * segments + i] = bottom;
                x[3 * segments + i] = left;
                y[3 * segments + i] = bottom - (bottom - top) * t;
            }
            Convert(x, y, toExternal);

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < x.Length; i++)
            {
                if (double.IsInfinity(x[i]) || double.IsInfinity(y[i]) || double.IsNaN(x[i]) || double.IsNaN(y[i])) continue;
                minX = Math.Min(minX, x[i]);
                maxX = Math.Max(maxX, x[i]);
                minY = Math.Min(minY, y[i]);
                maxY = Math.Max(maxY, y[i]);
            }
            if (minX > maxX)
            {
                throw new ArgumentException("The rectangle could not be converted.", "rectangle");
            }
            RectangleShape result = new RectangleShape(minX, maxY, maxX, minY);
            result.Id = rectangle.Id;
            result.Tag = rectangle.Tag;
            return result;
        }

        private Feature ConvertFeature(Feature feature, bool toExternal)
        {
            Validator.CheckParameterIsNotNull(feature, "feature");
            BaseShape shape = ConvertShape(feature.GetShape(), toExternal);
            Feature result = new Feature(shape.GetWellKnownBinary(), feature.Id, feature.ColumnValues);
            result.Tag = feature.Tag;
            return result;
        }
    }
}
