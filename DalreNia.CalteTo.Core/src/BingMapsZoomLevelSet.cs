/*
 * Builds a zoom level set whose twenty levels take their scales from a new
 * SphericalMercatorZoomLevelSet, so both sets share one ladder of scales. Only the Scale of each
 * level is copied, and every other level setting keeps what the ZoomLevelSet base gives it.
 */
using System;
using System.ComponentModel.Design;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a set of zoom levels that are used by Bing Maps.
    /// </summary>
    [Serializable]
    public class BingMapsZoomLevelSet : ZoomLevelSet
    {
        /// <summary>
        /// Initializes a new instance of the BingMapsZoomLevelSet class.
        /// </summary>
        public BingMapsZoomLevelSet()
        {
            // This is only a source of scale values. It is a local and is not kept once the
            // constructor ends.
            SphericalMercatorZoomLevelSet fakeZl = new SphericalMercatorZoomLevelSet();

            // Each level N gets the scale of the same level N in the source set, from 20 down to
            // 1.
            ZoomLevel20.Scale = fakeZl.ZoomLevel20.Scale;
            ZoomLevel19.Scale = fakeZl.ZoomLevel19.Scale;
            ZoomLevel18.Scale = fakeZl.ZoomLevel18.Scale;
            ZoomLevel17.Scale = fakeZl.ZoomLevel17.Scale;
            ZoomLevel16.Scale = fakeZl.ZoomLevel16.Scale;
            ZoomLevel15.Scale = fakeZl.ZoomLevel15.Scale;
            ZoomLevel14.Scale = fakeZl.ZoomLevel14.Scale;
            ZoomLevel13.Scale = fakeZl.ZoomLevel13.Scale;
            ZoomLevel12.Scale = fakeZl.ZoomLevel12.Scale;
            ZoomLevel11.Scale = fakeZl.ZoomLevel11.Scale;
            ZoomLevel10.Scale = fakeZl.ZoomLevel10.Scale;
            ZoomLevel09.Scale = fakeZl.ZoomLevel09.Scale;
            ZoomLevel08.Scale = fakeZl.ZoomLevel08.Scale;
            ZoomLevel07.Scale = fakeZl.ZoomLevel07.Scale;
            ZoomLevel06.Scale = fakeZl.ZoomLevel06.Scale;
            ZoomLevel05.Scale = fakeZl.ZoomLevel05.Scale;
            ZoomLevel04.Scale = fakeZl.ZoomLevel04.Scale;
            ZoomLevel03.Scale = fakeZl.ZoomLevel03.Scale;
            ZoomLevel02.Scale = fakeZl.ZoomLevel02.Scale;
            ZoomLevel01.Scale = fakeZl.ZoomLevel01.Scale;
        }

    }
}
