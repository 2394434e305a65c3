using System;
using System.Collections;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a kriging grid interpolation model.
    /// This model is a continuance circular one, which can create vary smooth grid value ranges.
    /// </summary>
    [Serializable]
    public class CircularKrigingGridInterpolationModel : KrigingGridInterpolationModel
    {
        #region Constructors

        /// <summary>
        /// Initialize a new instance of the <see cref="CircularKrigingGridInterpolationModel"/> class.
        /// </summary>
        public CircularKrigingGridInterpolationModel()
            : this(new Dictionary<PointShape, double>(), 5)
        { }

        /// <summary>
        /// Initialize a new instance of the <see cref="CircularKrigingGridInterpolationModel"/> class.
        /// </summary>
        /// <param name="points">Point value information referenced for kriging grid interpolation calculation.</param>
        public CircularKrigingGridInterpolationModel(IDictionary<PointShape, double> points)
            : this(points, 5)
        { }

        /// <summary>
        /// Initialize a new instance of the <see cref="CircularKrigingGridInterpolationModel"/> class.
        /// </summary>
        /// <param name="points">Point value information referenced for kriging grid interpolation calculation.</param>
        /// <param name="numberOfReferencedPoints">Number of closed points referenced for calculation.</param>
        public CircularKrigingGridInterpolationModel(IDictionary<PointShape, double> points, int numberOfReferencedPoints)
            : base(points, numberOfReferencedPoints)
        { }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the value of semivariance by given all required parameters.
        /// </summary>
        /// <param name="distance">The distance between 2 point values.
        /// The source points' values are calculated into statistical data.</param>
        /// <param name="coefficients">The coefficients of an empirical semivariance function.</param>
        /// <returns>Return the value of semivariance calculated by the equation.</returns>
        protected override double GetSemivarianceCore(double distance, EmpiricalFunctionCoefficients coefficients)
        {
            // Distances at or beyond Range take the flat branch. GetSillSlopeCore therefore only
            // sees distances below Range, and for non-negative distances its square root argument
            // stays positive.
            if (distance < coefficients.Range)
            {
                // Inside the range the sill is scaled by the slope term. At distance 0 the slope
                // is 0, so Sill 2 and Nugget 0.5 give 0.5.
                return coefficients.Nugget + coefficients.Sill * GetSillSlopeCore(distance, coefficients.Range);
            }
            else
            {
                // Beyond the range the value is constant; with Sill 2 and Nugget 0.5 it is 2.5.
                return coefficients.Sill + coefficients.Nugget;
            }
        }

        /// <summary>
        /// Gets the value of sill slope by given all required parameters.
        /// </summary>
        /// <param name="distance">The distance between 2 point values.
        /// The source points' values are calculated into statistical data.</param>
        /// <param name="range">The range is for an empirical distance function coefficients,
        /// such as Circular function, Gaussian function and Spherical function. </param>
        /// <returns>Return the value of sill slope calculated by the equation.</returns>
        protected override double GetSillSlopeCore(double distance, double range)
        {
            // A negative distance gives the same slope as the matching positive one.
            distance = Math.Abs(distance);
            // At distance 0 this is 1 - 0.6366197723675814 * acos(0), which is 0. Range must be
            // non-zero, or the divisions yield infinity or NaN.
            return 1 - 0.6366197723675814 * Math.Acos(distance / range) + 0.6366197723675814 * (distance / range) * Math.Sqrt(1 - (distance * distance / (range * range)));
        }

        #endregion
    }
}
