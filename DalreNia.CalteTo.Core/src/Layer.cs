namespace DalreNia.CalteTo.Core
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
#if !WindowsCE && !WINDOWS_PHONE && !SILVERLIGHT
    using Timer = System.Timers.Timer;
    using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
    using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
#endif
    #endregion

    public abstract partial class Layer
    {
        [Obfuscation(Exclude = true)]
        private TimeSpan drawingTime;
        [Obfuscation(Exclude = true)]
        private string name;
        [Obfuscation(Exclude = true)]
        private bool isVisible;
        [Obfuscation(Exclude = true)]
        private bool isOpen;
        [Obfuscation(Exclude = true)]
        private DrawingExceptionMode drawingExceptionMode;
        [Obfuscation(Exclude = true)]
        private bool isNegative;
        [Obfuscation(Exclude = true)]
        private bool isGrayscale;

        [NonSerialized]
        private EventHandler<DrawingProgressChangedEventArgs> drawingProgressChanged;
        [NonSerialized]
        private EventHandler<DrawingExceptionLayerEventArgs> drawingException;
        [NonSerialized]
        private EventHandler<DrawnExceptionLayerEventArgs> drawnException;

        /// <summary>
        /// Occurs when some progress is drawn on the layer.
        /// </summary>
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged
        {
            add { drawingProgressChanged += value; }
            remove { drawingProgressChanged -= value; }
        }

        /// <summary>
        /// Occurs when there is error while drawing on the layer.
        /// </summary>
        public event EventHandler<DrawingExceptionLayerEventArgs> DrawingException
        {
            add { drawingException += value; }
            remove { drawingException -= value; }
        }

        /// <summary>
        /// Occurs when there is error while drawing on the layer.
        /// </summary>
        public event EventHandler<DrawnExceptionLayerEventArgs> DrawnException
        {
            add { drawnException += value; }
            remove { drawnException -= value; }
        }

        [Obfuscation(Exclude = true)]
        private float transparency = 255;

        /// <summary>
        /// Initializes a new instance of a Layer Class
        /// </summary>
        protected Layer()
        {
            name = string.Empty;
            isVisible = true;
            transparency = 255;
            requestDrawingInterval = new TimeSpan();
        }

        /// <summary>
        /// Gets an indication that the current layer has been opened or not.
        /// </summary>
        public bool IsOpen
        {
            get { return IsOpenCore; }
        }

        /// <summary>
        /// Gets a value indicating whether this layer has bounding box.
        /// </summary>
        public virtual bool HasBoundingBox
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this layer is open or not.
        /// </summary>
        /// <remarks>Every layer needs to override <see cref="Layer.IsOpen"/> unless it is memory only.</remarks>
        protected virtual bool IsOpenCore
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// Gets the time it took to draw this layer.
        /// </summary>
        public TimeSpan DrawingTime 
        {
            get { return drawingTime; }
            protected set { drawingTime = value; }
        }

        /// <summary>
        /// Gets or sets the name of this layer.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets an indication if this layer is visible or not.
        /// </summary>
        public virtual bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        /// <summary>
        /// Gets or sets the transparency level (0-255). 0 is transparent, 255 is not transparent.
        /// </summary>
        /// <remarks>
        /// This is an access method for Transparency field.
        /// </remarks>
        public float Transparency
        {
            get { return transparency; }
            set
            {
                if (value > 255)
                {
                    transparency = 255;
                    return;
                }
                if (value < 0)
                {
                    transparency = 0;
                    return;
                }
                transparency = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether each pixel color value of this layer should be converted to RGB negative value. 
        /// A negative value is calculated as 255 minus RGB value. for example, 
        /// if a color was 255,0,0(Red) it should be set to 0,255,255(blue)
        /// </summary>
        public bool IsNegative
        {
            get { return isNegative; }
            set { isNegative = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether each pixel color value of this layer should be converted to Grayscale value.
        /// </summary>
        public bool IsGrayscale
        {
            get { return isGrayscale; }
            set { isGrayscale = value; }
        }

        /// <summary>
        /// Gets or sets the layer drawing exception mode.
        /// </summary>
        public DrawingExceptionMode DrawingExceptionMode
        {
            get { return drawingExceptionMode; }
            set { drawingExceptionMode = value; }
        }

        /// <summary>
        /// Please see <see cref="GetThreadSafetyLevelCore"/>.
        /// </summary>
        [Obsolete("This method is obsoleted. This API is only used internally and will be replaced by a new API in the near future.  Please do not call this API.")]
        public ThreadSafetyLevel GetThreadSafetyLevel()
        {
            return GetThreadSafetyLevelCore();
        }

        /// <summary>
        /// Override this method in those classes derived from Layer to indicate how well an instance of
        /// these classes will do when being used by multiple threads and doing some basic operations such
        /// as producing drawings and querying data.  Sub-types that override this method then usually need
        /// to override the Thread-safety Conduct methods if they want to say that different instances can
        /// be used in a thread-safe manner.
        /// </summary>
        [Obsolete("This method is obsoleted. This API is only used internally and will be replaced by a new API in the near future.  Please do not call this API.")]
        protected virtual ThreadSafetyLevel GetThreadSafetyLevelCore()
        {
            return ThreadSafetyLevel.Unsafe;
        }

        /// <summary>
        /// Creates a clone of this layer, but doesn't clone the underlying data.
        /// </summary>
        /// <returns>Clone of this layer.</returns>
        public Layer CloneDeep()
        {
            Validators.CheckIsOpenedWhenCloneDeep(IsOpen);

            return CloneDeepCore();
        }

        /// <summary>
        /// Creates a clone of this layer, but doesn't clone the underlying data.
        /// <remarks>
        /// <para>This method is raised by CloneDeep and it should be overridden by those who want a special implementation to clone layers.</para>
        /// <para>Clone deep method should prepare everything for this newly created layer. For example RequestDrawingInterval
        /// or Name or maybe some very important settings in your Layer. If we don’t override clone deep, the new layer won’t have those settings properly.</para>
        /// </remarks>
        /// </summary>
        /// <returns>Clone of this layer.</returns>
        protected virtual Layer CloneDeepCore()
        {
            Validators.CheckIsOpenedWhenCloneDeep(IsOpen);

            return (Layer)SerializeCloneDeep(this);
        }

        #region Layer Lifecycle methods

        /// <summary>
        /// Opens this layer for drawing or make it available for use. 
        /// </summary>
        /// <remarks>This method should be called before drawing, setting projection, querying 
        /// or doing anything regarding drawing this one layer. </remarks>
        public void Open()
        {
            if (!IsOpen)
            {
                isOpen = true;
                //Start requeset drawing timer
                StartRequestDrawing(); 
                OpenCore();
            }
        }

        /// <summary>
        /// Any pre-processing the layer needs to do. ex: open a database connection.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>
        /// Closes this layer for drawing or make it not available for use. 
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                isOpen = false;
                StopRequestDrawing();
                CloseCore();
            }
        }

        /// <summary>
        /// Any post-processing the layer needs to do. ex: close a database connection.
        /// </summary>
        protected virtual void CloseCore()
        {
        }
        #endregion

        /// <summary>
        /// Gets the bounding box of this layer's spatial extent. This will make visiting all the features in the data source.
        /// </summary>
        /// <remarks>For non spatial layers, <see cref=" RectangleShape.Empty"/> OR world coordinate will be returned.</remarks>
        public RectangleShape GetBoundingBox()
        {
            Validators.CheckLayerIsOpened(IsOpen);
            Validators.CheckLayerHasBoundingBox(HasBoundingBox);

            return GetBoundingBoxCore();
        }

        /// <summary>
        /// Gets the bounding box of this layer's spatial extent. This will make visiting all the features in the data source.
        /// </summary>
        protected virtual RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckLayerIsOpened(IsOpen);
            Validators.CheckLayerHasBoundingBox(HasBoundingBox);

            return new RectangleShape(-180, 90, 180, -90); // default world extent
        }

        #region Drawing methods
        /// <summary>
        /// Draws the layer's content onto the canvas. Every layer must implement this method.
        /// </summary>
        /// <param name="canvas">The canvas to draw onto.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected abstract void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);

        private GeoImage ApplyTranslations(Bitmap sourceBitmap)
        {
            GeoImage resultGeoImage = null;
            if (sourceBitmap.Width != 0 && sourceBitmap.Height != 0)
            {
                Graphics resultGraphics = null;
                Bitmap resultBitmap = null;
                Stream resultStream = null;

                ImageAttributes imageAttributes = null;
                try
                {
                    imageAttributes = GetImageAttributes();

                    resultBitmap = new Bitmap(sourceBitmap.Width, sourceBitmap.Height);
                    resultGraphics = Graphics.FromImage(resultBitmap);

                    Rectangle rectf = new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height);
                    resultGraphics.DrawImage(sourceBitmap, rectf, 0, 0, sourceBitmap.Width, sourceBitmap.Height, GraphicsUnit.Pixel, imageAttributes);

                    Stream memoryStream = new MemoryStream();
                    resultBitmap.Save(memoryStream, ImageFormat.Png);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    resultGeoImage = new GeoImage(memoryStream);
                }
                finally
                {
                    if (resultGraphics != null) resultGraphics.Dispose();
                    if (resultStream != null) resultStream.Dispose();
                    if (imageAttributes != null) imageAttributes.Dispose();
                    if (resultBitmap != null) resultBitmap.Dispose();
                }
            }
            return resultGeoImage;
        }

        private ImageAttributes GetImageAttributes()
        {
            ImageAttributes imageAttributes = new ImageAttributes();
            if (isGrayscale)
            {
                imageAttributes = GrayScaleImage();
            }
            else if (isNegative)
            {
                imageAttributes = NegativeImage();
            }
            else if (transparency != 255)
            {
                imageAttributes = TranslateImage();
            }
            return imageAttributes;
        }

        private ImageAttributes TranslateImage()
        {
            float[][] colorMatrixElements =
                {
                    new float[] {1, 0, 0, 0, 0},
                    new float[] {0, 1, 0, 0, 0},
                    new float[] {0, 0, 1, 0, 0},
                    new float[] {0, 0, 0, transparency / 255, 0},
                    new float[] {0, 0, 0, 0, 1}
                };

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);

            ImageAttributes imageAttributesOpacity = new ImageAttributes();
            imageAttributesOpacity.SetColorMatrix(colorMatrix);
            return imageAttributesOpacity;
        }

        private static ImageAttributes NegativeImage()
        {
            float[][] colorMatrixElements =
                {
                    new float[] {-1, 0, 0, 0, 0},
                    new float[] {0, -1, 0, 0, 0},
                    new float[] {0, 0, -1, 0, 0},
                    new float[] {0, 0, 0,  1, 0},
                    new float[] {1, 1, 1,  0, 1}
                };

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);

            ImageAttributes imageAttributesGrayScale = new ImageAttributes();
            imageAttributesGrayScale.SetColorMatrix(colorMatrix);
            return imageAttributesGrayScale;
        }

        private ImageAttributes GrayScaleImage()
        {
            float[][] colorMatrixElements =
                {
                    new float[] {0.299F, 0.299F, 0.299F,0, 0},
                    new float[] {0.587F, 0.587F, 0.587F,0, 0},
                    new float[] {0.114F, 0.114F, 0.114F,0, 0},
                    new float[] {0,0,0,                 transparency / 255, 0},
                    new float[] {0, 0, 0, 0, 1}
                };

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
            ImageAttributes imageAttributesGrayScale = new ImageAttributes();
            imageAttributesGrayScale.SetColorMatrix(colorMatrix);
            return imageAttributesGrayScale;
        }

        /// <summary>
        /// Draws to the canvas.
        /// </summary>
        /// <param name="canvas">The canvas to draw onto.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labeledInLayers");

            try
            {
                canvas.DrawingProgressChanged += canvas_ProgressDrawing;
                Stopwatch stopwatch = Stopwatch.StartNew();
                if (IsVisible)
                {
                    Bitmap overviewImage = null;
                    GeoImage resultBitmap = null;
                    try
                    {
                        if (transparency != 255 || isGrayscale || isNegative)
                        {
                            overviewImage = new Bitmap((int)canvas.Width, (int)canvas.Height, PixelFormat.Format32bppPArgb);
                            GdiPlusGeoCanvas overviewCanvas = new GdiPlusGeoCanvas();
                            overviewCanvas.BeginDrawing(overviewImage, canvas.CurrentWorldExtent, canvas.MapUnit);
                            DrawCore(overviewCanvas, labelsInAllLayers);
                            overviewCanvas.EndDrawing();

                            resultBitmap = ApplyTranslations(overviewImage);
                            canvas.DrawScreenImageWithoutScaling(resultBitmap, canvas.Width / 2f, canvas.Height / 2f, DrawingLevel.LevelOne, 0, 0, 0);
                        }
                        else
                        {
                            DrawCore(canvas, labelsInAllLayers);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (drawingExceptionMode == DrawingExceptionMode.DrawException)
                        {
                                DrawException(canvas, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        if (overviewImage != null) overviewImage.Dispose();
                        if (resultBitmap != null) resultBitmap.Dispose();
                    }
                }
                stopwatch.Stop();
                drawingTime = stopwatch.Elapsed;
            }
            finally
            {
                canvas.DrawingProgressChanged -= canvas_ProgressDrawing;
            }
        }

        /// <summary>
        /// Draws a red cross and pink rectangle to represent an error.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="e">The exception that occured.</param>
        protected void DrawException(GeoCanvas canvas, Exception e)
        {
            DrawingExceptionLayerEventArgs args = new DrawingExceptionLayerEventArgs(canvas, e, false);
            OnDrawingException(args);
            if (!args.Cancel)
                DrawExceptionCore(canvas, e);

            DrawnExceptionLayerEventArgs drawnExceptionargs = new DrawnExceptionLayerEventArgs(canvas, e);
            OnDrawnException(drawnExceptionargs);
        }

        /// <summary>
        /// Draws a red cross and pink rectangle to represent an error.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="e">The exception that occured.</param>
        protected virtual void DrawExceptionCore(GeoCanvas canvas, Exception e)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            canvas.Clear(new GeoSolidBrush(GeoColor.FromArgb(128, 255, 192, 203)));

            Bitmap redCross = Resources.DrawExceptionRedCross;
            MemoryStream redCrossStream = new MemoryStream();
            redCross.Save(redCrossStream, ImageFormat.Png);
            redCrossStream.Seek(0, SeekOrigin.Begin);
            redCross.Dispose();


            canvas.DrawScreenImageWithoutScaling(new GeoImage(redCrossStream), canvas.Width / 2f, canvas.Height / 2f, DrawingLevel.LabelLevel, 0, 0, 0);
        }

        /// <summary>
        /// Raises the <see cref="Layer.DrawingException"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDrawingException(DrawingExceptionLayerEventArgs e)
        {
            EventHandler<DrawingExceptionLayerEventArgs> handler = drawingException;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Layer.DrawnException"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDrawnException(DrawnExceptionLayerEventArgs e)
        {
            EventHandler<DrawnExceptionLayerEventArgs> handler = drawnException;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Layer.DrawingProgressChanged"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDrawingProgressChanged(DrawingProgressChangedEventArgs e)
        {
            EventHandler<DrawingProgressChangedEventArgs> handler = drawingProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void canvas_ProgressDrawing(object sender, DrawingProgressChangedEventArgs e)
        {
            OnDrawingProgressChanged(e);
        }
        #endregion

        private static object SerializeCloneDeep(object instance)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(buffer, instance);
            buffer.Seek(0, SeekOrigin.Begin);
            return formatter.Deserialize(buffer);
        }      

    }
}
