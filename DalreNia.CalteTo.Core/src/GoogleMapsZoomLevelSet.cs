/*
 * Builds a zoom level set whose twenty levels take their scales from a new
 * SphericalMercatorZoomLevelSet; only Scale is copied, so every other setting of the inherited
 * levels stays as the base constructor left it.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides a default zoom level set (the same as in Google Maps).
    /// </summary>
    [Serializable]
    public class GoogleMapsZoomLevelSet : ZoomLevelSet
    {
        /// <summary>
        /// Initializes a new instance of the GoogleMapsZoomLevelSet class.
        /// </summary>
        public GoogleMapsZoomLevelSet()
        {
            // This instance only supplies the scales; each level here is paired with the level of
            // the same number, 20 down to 01, so level N here gets exactly the scale of level N
            // there.
            SphericalMercatorZoomLevelSet googleZoomLevel = new SphericalMercatorZoomLevelSet();
            ZoomLevel20.Scale = googleZoomLevel.ZoomLevel20.Scale;
            ZoomLevel19.Scale = googleZoomLevel.ZoomLevel19.Scale;
            ZoomLevel18.Scale = googleZoomLevel.ZoomLevel18.Scale;
            ZoomLevel17.Scale = googleZoomLevel.ZoomLevel17.Scale;
            ZoomLevel16.Scale = googleZoomLevel.ZoomLevel16.Scale;
            ZoomLevel15.Scale = googleZoomLevel.ZoomLevel15.Scale;
            ZoomLevel14.Scale = googleZoomLevel.ZoomLevel14.Scale;
            ZoomLevel13.Scale = googleZoomLevel.ZoomLevel13.Scale;
            ZoomLevel12.Scale = googleZoomLevel.ZoomLevel12.Scale;
            ZoomLevel11.Scale = googleZoomLevel.ZoomLevel11.Scale;
            ZoomLevel10.Scale = googleZoomLevel.ZoomLevel10.Scale;
            ZoomLevel09.Scale = googleZoomLevel.ZoomLevel09.Scale;
            ZoomLevel08.Scale = googleZoomLevel.ZoomLevel08.Scale;
            ZoomLevel07.Scale = googleZoomLevel.ZoomLevel07.Scale;
            ZoomLevel06.Scale = googleZoomLevel.ZoomLevel06.Scale;
            ZoomLevel05.Scale = googleZoomLevel.ZoomLevel05.Scale;
            ZoomLevel04.Scale = googleZoomLevel.ZoomLevel04.Scale;
            ZoomLevel03.Scale = googleZoomLevel.ZoomLevel03.Scale;
            ZoomLevel02.Scale = googleZoomLevel.ZoomLevel02.Scale;
            ZoomLevel01.Scale = googleZoomLevel.ZoomLevel01.Scale;
        }
    }
}
