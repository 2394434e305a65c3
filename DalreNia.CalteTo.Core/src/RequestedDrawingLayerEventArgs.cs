using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The arguments of Layer.RequestedDrawing: the extents a layer asks to have drawn again and
    /// how long the request may wait, as they stood once the RequestingDrawing handlers had run.
    /// </summary>
    [Serializable]
    public class RequestedDrawingLayerEventArgs : EventArgs
    {
        private TimeSpan bufferTime;
        private Collection<RectangleShape> extentsToRefresh;

        public RequestedDrawingLayerEventArgs(IEnumerable<RectangleShape> extentsToRefresh, TimeSpan bufferTime)
        {
            this.bufferTime = bufferTime;
            this.extentsToRefresh = new Collection<RectangleShape>();
            if (extentsToRefresh != null)
            {
                foreach (RectangleShape extent in extentsToRefresh)
                {
                    this.extentsToRefresh.Add(extent);
                }
            }
        }

        public TimeSpan BufferTime
        {
            get { return bufferTime; }
        }

        public Collection<RectangleShape> ExtentsToRefresh
        {
            get { return extentsToRefresh; }
        }
    }
}
