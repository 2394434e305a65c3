using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The north offsets at a place and date, as MagneticDeclinationAdornmentLayer.GetMagneticDeclination
    /// returns them.
    /// </summary>
    [Serializable]
    public class MagneticDeclination
    {
        /// <summary>
        /// Gets or sets the magnetic declination in decimal degrees, east positive: the angle from
        /// true north to magnetic north.
        /// </summary>
        public double MagneticNorthInDegree { get; set; }

        /// <summary>
        /// Gets or sets the yearly change of the declination, in minutes of arc per year, as text.
        /// </summary>
        public string ChangedByYear { get; set; }

        /// <summary>
        /// Gets or sets the grid convergence in decimal degrees: the angle between true north and
        /// the UTM grid north of the zone.
        /// </summary>
        public double GridNorthInDegree { get; set; }

        /// <summary>
        /// Gets or sets the central meridian of the UTM zone, in decimal degrees.
        /// </summary>
        public double CentralMeridian { get; set; }

        /// <summary>
        /// Gets or sets the UTM zone, such as "32 T", or a UPS area such as "UPS Z".
        /// </summary>
        public string Zone { get; set; }
    }
}
