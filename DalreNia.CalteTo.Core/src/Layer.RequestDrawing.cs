namespace DalreNia.CalteTo.Core
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
    
#if !WindowsCE && !WINDOWS_PHONE && !SILVERLIGHT
    using Timer = System.Timers.Timer;
    using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
    using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
#endif

#if WINDOWS_PHONE || WindowsCE || SILVERLIGHT
    using ElapsedEventArgs = System.EventArgs; 
#endif
    
    #endregion

    /// <summary>
    /// 
    /// Represents a single layer of data in CalteTo.  Layers can be added to 
    /// any of the <see cref="LayerCollection"/> classes.  
    /// 
    /// Make sure you call <see cref="Layer.Open"/> before you draw. 
    /// 
    /// At the minimum the <see cref="Layer.DrawCore"/> method needs to be implemented. Open and Get Bounding Box method should be implemented for spatial layer. 
    /// The Projection Converter should be set in Open() method. This converter will convert data from client (GeoCollection) into the data source projection. 
    /// A typical Layer class shouldn't deal with any routines related to creating coordinate converter and transforming those GeoCollection objects.  A typical draw code should look like this:
    /// 
    /// <![CDATA[
    /// Layer lay = new ShapeFileFeatureLayer("C:\ShapeData\USA.shp");
    /// lay.Open();
    /// lay.Refresh(); //Force the request immediately, don’t wait but queue it.
    /// lay.Draw(this.RenderCanvas);
    /// lay.Close();
    /// ]]>
    /// </summary>
    [Serializable]
    public abstract partial class Layer
    {
        internal static readonly RectangleShape DefaultExtentToRefresh = new RectangleShape(double.MinValue, double.MaxValue, double.MaxValue, double.MinValue);
        internal static readonly TimeSpan DefaultRequestDrawingBufferTime = TimeSpan.Zero;

        [Obfuscation]
        private TimeSpan requestDrawingInterval;
        // This field only matter when using timer refresh. 
        [NonSerialized]
        private Timer requestDrawingTimer;

        /// <summary>
        /// Occurs when a layer requests things to be drawn.
        /// </summary>
        [NonSerialized]
        private EventHandler<RequestedDrawingLayerEventArgs> requestedDrawing;

        /// <summary>
        /// Occurs when a layer before is requesting things to be drawn.
        /// </summary>
        [NonSerialized]
        private EventHandler<RequestingDrawingLayerEventArgs> requestingDrawing;

        /// <summary>
        /// Occurs when a layer requests things to be drawn.
        /// </summary>
        public event EventHandler<RequestedDrawingLayerEventArgs> RequestedDrawing
        {
            add { requestedDrawing += value; }
            remove { requestedDrawing -= value; }
        }

        /// <summary>
        /// Occurs when a layer before is requesting things to be drawn.
        /// </summary>
        public event EventHandler<RequestingDrawingLayerEventArgs> RequestingDrawing
        {
            add { requestingDrawing += value; }
            remove { requestingDrawing -= value; }
        }

        /// <summary>
        /// Gets or sets the time interval at which timer refreshes are triggered.
        /// </summary>
        /// <remarks>The default is TimeSpan.Zero, which means there is no timer refresh at all.</remarks>
        public TimeSpan RequestDrawingInterval
        {
            get { return requestDrawingInterval; }
            set
            {
                requestDrawingInterval = value;
                if (requestDrawingTimer != null)
                {
                    if (requestDrawingInterval.TotalMilliseconds > 0)
                    {
                        requestDrawingTimer.Interval = requestDrawingInterval.TotalMilliseconds;
                        requestDrawingTimer.Start();
                    }
                    else
                    {
                        requestDrawingTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Requests the whole rectangle world area will be refreshed at the layer level.
        /// </summary>
        public void RequestDrawing()
        {
            RequestDrawingCore(new[] { DefaultExtentToRefresh }, DefaultRequestDrawingBufferTime);
        }

        /// <summary>
        /// Requests a specific rectangle area will be refreshed at the layer level.
        /// </summary>
        public void RequestDrawing(RectangleShape extentToRefresh)
        {
            RequestDrawingCore(new[] { extentToRefresh }, DefaultRequestDrawingBufferTime);
        }

        /// <summary>
        /// Requests the specific rectangle areas will be refreshed at the layer level.
        /// </summary>
        public void RequestDrawing(IEnumerable<RectangleShape> extentsToRefresh)
        {
            RequestDrawingCore(extentsToRefresh, DefaultRequestDrawingBufferTime);
        }

        /// <summary>
        /// Requests the whole rectangle world area will be refreshed at the layer level with the specific buffer time.
        /// </summary>
        public void RequestDrawing(TimeSpan bufferTime)
        {
            RequestDrawingCore(new[] { DefaultExtentToRefresh }, bufferTime);
        }

        /// <summary>
        /// Requests the specific rectangle area will be refreshed at the layer level with the specific buffer time.
        /// </summary>
        public void RequestDrawing(RectangleShape extentToRefresh, TimeSpan bufferTime)
        {
            RequestDrawingCore(new[] { extentToRefresh }, bufferTime);
        }

        /// <summary>
        /// Requests the specific rectangle areas will be refreshed at the layer level with the specific buffer time.
        /// </summary>
        public void RequestDrawing(IEnumerable<RectangleShape> extentsToRefresh, TimeSpan bufferTime)
        {
            RequestDrawingCore(extentsToRefresh, bufferTime);
        }

        private void StartRequestDrawing()
        {
            if (requestDrawingTimer == null)
            {
                requestDrawingTimer = new Timer();
                requestDrawingTimer.Elapsed += RequestDrawingTimer_Elapsed;
            }

            if (RequestDrawingInterval.TotalMilliseconds > 0)
            {
                requestDrawingTimer.Interval = RequestDrawingInterval.TotalMilliseconds;
                requestDrawingTimer.Start();
            }
            else
            {
                requestDrawingTimer.Stop();
            }
        }

        private void StopRequestDrawing()
        {
            if (requestDrawingTimer != null)
            {
                requestDrawingTimer.Stop();
            }
        }

        /// <summary>
        /// Raises the <see cref="Layer.RequestedDrawing"/> event.
        /// </summary>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void OnRequestedDrawing(RequestedDrawingLayerEventArgs eventArgs)
        {
            EventHandler<RequestedDrawingLayerEventArgs> handler = requestedDrawing;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raises the <see cref="Layer.RequestingDrawing"/> event.
        /// </summary>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void OnRequestingDrawing(RequestingDrawingLayerEventArgs eventArgs)
        {
            EventHandler<RequestingDrawingLayerEventArgs> handler = requestingDrawing;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private void RequestDrawingCore(IEnumerable<RectangleShape> extentsToRefresh, TimeSpan bufferTime)
        {
            RequestingDrawingLayerEventArgs requestEventArgs = new RequestingDrawingLayerEventArgs(extentsToRefresh, bufferTime);
            OnRequestingDrawing(requestEventArgs);

            if (!requestEventArgs.Cancel)
            {
                RequestedDrawingLayerEventArgs layerRefreshRequestedEventArgs = new RequestedDrawingLayerEventArgs(requestEventArgs.ExtentsToRefresh, requestEventArgs.BufferTime);
                OnRequestedDrawing(layerRefreshRequestedEventArgs);
            }
        }

        private void RequestDrawingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RequestDrawing(DefaultExtentToRefresh, DefaultRequestDrawingBufferTime);
        }
    }
} 
