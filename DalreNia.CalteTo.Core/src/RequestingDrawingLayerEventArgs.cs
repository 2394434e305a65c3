using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the <see cref="Layer.RequestingDrawingLayerDataCore(RequestingDrawingLayerEventArgs, Object, Object)"/>.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = false, StripAfterObfuscation = true, ApplyToMembers = true)]
    public class RequestingDrawingLayerEventArgs : EventArgs
    {
        [Obfuscation]
        private TimeSpan bufferTime;
        [Obfuscation]
        private Collection<RectangleShape> extentsToRefresh;

        /// <summary>
        /// Cancel's field is left out of renaming, unlike the other fields.
        /// </summary>
        [Obfuscation(Exclude=true)]
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        public RequestingDrawingLayerEventArgs():this(Layer.DefaultExtentToRefresh)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        /// <param name="extentToRefresh">The extent of the layer needs to be refreshed.</param>
        public RequestingDrawingLayerEventArgs(RectangleShape extentToRefresh) : this(new RectangleShape[]{extentToRefresh})
        {
           
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        /// <param name="extentsToRefresh">The collection of extent of the layer needs to be refreshed.</param>
        public RequestingDrawingLayerEventArgs(IEnumerable<RectangleShape> extentsToRefresh) : this(extentsToRefresh, Layer.DefaultRequestDrawingBufferTime)
        {
          
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        /// <param name="bufferTime">BufferTime can only be used in cache mode. If the bufferTime is less than or equal to zero, it will take the default value, default value is 10 milliseconds. This parameter influences the number of events are consolidated</param>
        public RequestingDrawingLayerEventArgs(TimeSpan bufferTime) : this(Layer.DefaultExtentToRefresh, bufferTime)
        {
          
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        /// <param name="extentToRefresh">The extent of the layer needs to be refreshed.</param>
        /// <param name="bufferTime">BufferTime can only be used in cache mode. If the bufferTime is less than or equal to zero, it will take the default value, default value is 10 milliseconds. This parameter influences the number of events are consolidated</param>
        public RequestingDrawingLayerEventArgs(RectangleShape extentToRefresh, TimeSpan bufferTime) : this(new RectangleShape[]{extentToRefresh}, bufferTime)
        {
           
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestingDrawingLayerEventArgs"/> class.
        /// </summary>
        /// <param name="extentsToRefresh">The collection of extent of the layer needs to be refreshed.</param>
        /// <param name="bufferTime">BufferTime can only be used in cache mode. If the bufferTime is less than or equal to zero, it will take the default value, default value is 10 milliseconds. This parameter influences the number of events are consolidated</param>
        public RequestingDrawingLayerEventArgs(IEnumerable<RectangleShape> extentsToRefresh, TimeSpan bufferTime)
        {
            // Stored as given; no default is applied here for zero or negative values.
            this.bufferTime = bufferTime;
            // Always a fresh collection, so the caller's sequence is copied and later changes to
            // it are not seen here.
            this.extentsToRefresh = new Collection<RectangleShape>();
            // A null sequence yields an empty list rather than an exception. Null items inside the
            // sequence are still copied, so the single-extent constructors can put a null entry in
            // the list.
            if (extentsToRefresh != null)
            {
                foreach (var extent in extentsToRefresh)
                {
                    this.extentsToRefresh.Add(extent);
                }
            }
        }

        /// <summary>
        /// Gets or sets the BufferTime can only be used in cache mode. If the bufferTime is less than or equal to zero, it will take the default value, default value is 10 milliseconds. This parameter influences the number of events are consolidated
        /// </summary>
        /// <value>The buffer time.</value>
        public TimeSpan BufferTime
        {
            get
            {
                return bufferTime;
            }
            set
            {
                bufferTime = value;
            }
        }

        /// <summary>
        /// Gets the extents of the layer that has been invalidated.
        /// </summary>
        /// <value>The extents.</value>
        public Collection<RectangleShape> ExtentsToRefresh
        {
            // Returns the live collection; handlers may add or remove extents directly.
            get
            {
                return extentsToRefresh;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the processes should be cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
