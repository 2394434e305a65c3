using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lengths on a printed page. The page is drawn in its own world coordinates, whose unit is
    /// the point of the printing layers: 1/96 inch, one pixel of a page shown at its real size on
    /// a 96-dpi screen. A page canvas's scale relates those points to its pixels, whatever
    /// GeographyUnit it is begun with, so GetPointsPerGeographyUnit(canvas.MapUnit) divided by
    /// canvas.CurrentScale is the canvas pixels per point.
    /// </summary>
    internal static class PrinterHelper
    {
        private const double PointsPerInch = 96;
        private const double InchesPerMeter = 1 / 0.0254000508;
        private const double InchesPerFoot = 12;
        private const double MetersPerDegree = 111319.490793;

        /// <summary>
        /// The points in one unit, with the inches per unit that map scales use.
        /// </summary>
        internal static double GetPointsPerGeographyUnit(GeographyUnit unit)
        {
            switch (unit)
            {
                case GeographyUnit.Meter:
                    return InchesPerMeter * PointsPerInch;
                case GeographyUnit.Feet:
                    return InchesPerFoot * PointsPerInch;
                case GeographyUnit.DecimalDegree:
                    return MetersPerDegree * InchesPerMeter * PointsPerInch;
                default:
                    throw new ArgumentOutOfRangeException("unit", ExceptionDescription.EnumerationOutOfRange);
            }
        }

        /// <summary>
        /// The page points in one printing unit. PrintingUnit.Point is the typographic point,
        /// 1/72 inch.
        /// </summary>
        internal static double GetPointsPerPrintingUnit(PrintingUnit unit)
        {
            switch (unit)
            {
                case PrintingUnit.Millimeter:
                    return PointsPerInch / 25.4;
                case PrintingUnit.Centimeter:
                    return PointsPerInch / 2.54;
                case PrintingUnit.Meter:
                    return PointsPerInch / 0.0254;
                case PrintingUnit.Inch:
                    return PointsPerInch;
                case PrintingUnit.Point:
                    return PointsPerInch / 72;
                default:
                    throw new ArgumentOutOfRangeException("unit", ExceptionDescription.EnumerationOutOfRange);
            }
        }
    }
}
