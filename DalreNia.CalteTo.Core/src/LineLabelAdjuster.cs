/*
 * Holds a line label's placement as a midpoint, a segment length and an angle, all set once by a
 * constructor and exposed only through read-only properties.
 */
namespace DalreNia.CalteTo.Core
{
    internal class LineLabelAdjuster
    {
        private double angle;
        private double lineSegmentLength;
        private PointShape midLinePoint;

        /// <summary>
        /// Defaults to a new point at (0, 0) with zero length and zero angle.
        /// </summary>
        public LineLabelAdjuster()
            : this(new PointShape(0, 0), 0, 0)
        {
        }

        public LineLabelAdjuster(PointShape midLinePoint, double lineSegmentLength, double angle)
        {
            this.midLinePoint = midLinePoint;
            this.lineSegmentLength = lineSegmentLength;
            this.angle = angle;
        }

        public PointShape MidLinePoint
        {
            get { return midLinePoint; }
        }

        public double LineSegmentLength
        {
            get { return lineSegmentLength; }
        }

        public double Angle
        {
            get { return angle; }
        }
    }
}
