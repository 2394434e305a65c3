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
        /// Draws the image of the canvas extent over the whole canvas; draws nothing when the
        /// source gives no image.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckLayerIsOpened(IsOpen);

            GeoImage image = imageSource.GetImage(canvas.CurrentWorldExtent, (int)canvas.Width, (int)canvas.Height);
            if (image != null)
            {
                using (image)
                {
                    canvas.DrawScreenImage(image, canvas.Width / 2f, canvas.Height / 2f, canvas.Width, canvas.Height, DrawingLevel.LevelOne, 0, 0, 0);
                }
            }
        }
    }
}
