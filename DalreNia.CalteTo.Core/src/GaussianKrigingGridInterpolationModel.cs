using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Specifies the kind of kriging model uses a gaussian semivariogram.
    /// </summary>
    [Serializable]
    public class GaussianKrigingGridInterpolationModel : KrigingGridInterpolationModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GaussianKrigingGridInterpolationModel"/> class.
        /// </summary>
        public GaussianKrigingGridInterpolationModel()
            : this(new Dictionary<PointShape, double>(), 5)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GaussianKrigingGridInterpolationModel"/> class.
        /// </summary>
        /// <param name="points">A collection of the points</param>
        public GaussianKrigingGridInterpolationModel(IDictionary<PointShape, double> points)
            : this(points, 5)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GaussianKrigingGridInterpolationModel"/> class.
        /// </summary>
        /// <param name="points">A collection of the points</param>
        /// <param name="numberOfRefrencedPoints">The number of the refereences those are used to calculate the value of the cell once.</param>
        /// <exception cref="ArgumentNullException"><i>points</i> is null.</exception>
        public GaussianKrigingGridInterpolationModel(IDictionary<PointShape, double> points, int numberOfRefrencedPoints)
            : base(points, numberOfRefrencedPoints)
        { }

        /// <summary>
        /// Gets the sill slope
        /// </summary>
        /// <param name="distance">The distance</param>
        /// <param name="range">The range</param>
        /// <returns>The value of the sill slope</returns>
        protected override double GetSillSlopeCore(double distance, double range)
        {
            distance = Math.Abs(distance);
            return 1d - Math.Exp(-(distance * distance) / (range * range));
        }
    }
}
