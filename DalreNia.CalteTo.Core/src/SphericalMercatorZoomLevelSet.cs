/*
 * Sets the scales of the twenty zoom levels inherited from ZoomLevelSet, running from about
 * 1:591.7 million at level 1 down to about 1:1128 at level 20.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A openstreetmap and Google mercator zoomlevelshared object
    /// </summary>
    [Serializable]
    public class SphericalMercatorZoomLevelSet : ZoomLevelSet
    {
        /// <summary>
        /// Creates a new instance of the SphericalMercatorZoomLevelSet class
        /// </summary>
        public SphericalMercatorZoomLevelSet()
        {
            // Each scale is twice the scale of the next higher-numbered level, within rounding;
            // for example, 1128.49722 × 2 = 2256.99444. Each step toward level 1 therefore doubles
            // the scale denominator.
            ZoomLevel20.Scale = 1128.49722;
            ZoomLevel19.Scale = 2256.99444;
            ZoomLevel18.Scale = 4513.98888;
            ZoomLevel17.Scale = 9027.977761;
            ZoomLevel16.Scale = 18055.95552;
            ZoomLevel15.Scale = 36111.91104;
            ZoomLevel14.Scale = 72223.82209;
            ZoomLevel13.Scale = 144447.6442;
            ZoomLevel12.Scale = 288895.2884;
            ZoomLevel11.Scale = 577790.5767;
            ZoomLevel10.Scale = 1155581.153;
            ZoomLevel09.Scale = 2311162.307;
            ZoomLevel08.Scale = 4622324.614;
            ZoomLevel07.Scale = 9244649.227;
            ZoomLevel06.Scale = 18489298.45;
            ZoomLevel05.Scale = 36978596.91;
            ZoomLevel04.Scale = 73957193.82;
            ZoomLevel03.Scale = 147914387.6;
            ZoomLevel02.Scale = 295828775.3;
            ZoomLevel01.Scale = 591657550.5;
        }
    }
}
