using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer that draws the image its RasterSource gives for the canvas extent and size. The
    /// derived layers set ImageSource in their constructors; opening the layer opens it.
    /// </summary>
    [Serializable]
    public abstract class RasterLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private RasterSource imageSource;

        protected RasterLayer()
        {
        }

        /// <summary>
        /// Gets or sets the source of the images this layer draws.
        /// </summary>
        public RasterSource ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; }
        }

        /// <summary>
        /// Opens the image source.
        /// </summary>
        protected override void OpenCore()
        {
            imageSource.Open();
        }

        /// <summary>
        /// Closes the image source.
        /// </summary>
        protected override void CloseCore()
        {
            imageSource.Close();
        }

        /// <summary>
        /// Gets the bounding box of the image source.
        /// </summary>
        protected override RectangleShape GetBoundingBoxCore()
        {
            return imageSource.GetBoundingBox();
        }

        /// <summary>
        /// Draws the image the source gives for the canvas extent where it belongs: a source
        /// answers with the part of its image inside the extent, or, with a projection, with the
        /// whole extent. Draws nothing when the extent misses the image or the source gives no
        /// image.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckLayerIsOpened(IsOpen);

            RectangleShape worldExtent = canvas.CurrentWorldExtent;
            RectangleShape imageExtent = imageSource.GetBoundingBox().GetIntersection(worldExtent);
            if (imageExtent == null || imageExtent.Width == 0 || imageExtent.Height == 0)
            {
                return;
            }
            if (imageSource.Projection != null)
            {
                imageExtent = worldExtent;
            }

            GeoImage image = imageSource.GetImage(worldExtent, (int)canvas.Width, (int)canvas.Height);
            if (image != null)
            {
                using (image)
                {
                    PointShape center = imageExtent.GetCenterPoint();
                    float width = (float)(imageExtent.Width * canvas.Width / worldExtent.Width);
                    float height = (float)(imageExtent.Height * canvas.Height / worldExtent.Height);
                    canvas.DrawWorldImage(image, center.X, center.Y, width, height, DrawingLevel.LevelOne);
                }
            }
        }
    }
}
