using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ordinary kriging: a cell's value is the weighted sum of the values of the data points
    /// nearest its center, with weights that sum to 1 and come from the semivariances between
    /// those points and the center. The semivariogram's shape comes from the subclass
    /// (GetSillSlopeCore, GetSemivarianceCore); its sill and nugget are fitted by least squares
    /// to the points' empirical semivariogram, with the range taken as the largest distance
    /// between two points.
    /// </summary>
    [Serializable]
    public abstract class KrigingGridInterpolationModel
    {
        private const int lagCount = 12;

        [Obfuscation(Exclude = true)]
        private Dictionary<PointShape, double> points;
        [Obfuscation(Exclude = true)]
        private int numberOfReferencedPoints;

        [NonSerialized]
        private object fittedSource;
        [NonSerialized]
        private int fittedCount;
        [NonSerialized]
        private double[] xs;
        [NonSerialized]
        private double[] ys;
        [NonSerialized]
        private double[] values;
        [NonSerialized]
        private EmpiricalFunctionCoefficients coefficients;
        [NonSerialized]
        private object fitLock;

        /// <summary>
        /// The points are copied. A model made without points uses the data points of the grid
        /// definition it is given.
        /// </summary>
        protected KrigingGridInterpolationModel(IDictionary<PointShape, double> points, int numberOfReferencedPoints)
        {
            Validators.CheckParameterIsNotNull(points, "points");

            this.points = new Dictionary<PointShape, double>(points);
            this.numberOfReferencedPoints = numberOfReferencedPoints;
        }

        /// <summary>
        /// The value at the center of the cell. It throws InvalidOperationException when the
        /// points are too few (fewer than three) or lie so that no semivariogram can be fitted
        /// (all pairs as far apart). A cell whose kriging system has no solution (two referenced
        /// points at one place with different values) gets the grid's no-data value.
        /// </summary>
        public double Interpolate(RectangleShape cellExtent, GridDefinition gridDefinition)
        {
            Validators.CheckParameterIsNotNull(cellExtent, "cellExtent");
            Validators.CheckParameterIsNotNull(gridDefinition, "gridDefinition");

            return InterpolateCore(cellExtent, gridDefinition);
        }

        protected virtual double InterpolateCore(RectangleShape cellExtent, GridDefinition gridDefinition)
        {
            Fit(gridDefinition);

            PointShape center = cellExtent.GetCenterPoint();
            int[] nearest = GetNearestPoints(center.X, center.Y);
            int count = nearest.Length;

            bool allEqual = true;
            for (int i = 1; i < count; i++)
            {
                if (values[nearest[i]] != values[nearest[0]])
                {
                    allEqual = false;
                    break;
                }
            }
            // Any weights that sum to 1 give this value back.
            if (allEqual)
            {
                return values[nearest[0]];
            }

            double[,] matrix = new double[count + 1, count + 2];
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    matrix[i, j] = GetSemivariance(Distance(nearest[i], xs[nearest[j]], ys[nearest[j]]));
                }
                matrix[i, count] = 1;
                matrix[count, i] = 1;
                matrix[i, count + 1] = GetSemivariance(Distance(nearest[i], center.X, center.Y));
            }
            matrix[count, count] = 0;
            matrix[count, count + 1] = 1;

            double[] weights = Solve(matrix, count + 1);
            if (weights == null)
            {
                return gridDefinition.NoDataValue;
            }

            double result = 0;
            for (int i = 0; i < count; i++)
            {
                result += weights[i] * values[nearest[i]];
            }
            return result;
        }

        /// <summary>
        /// The semivariance for a distance. By default the nugget plus the sill times the sill
        /// slope.
        /// </summary>
        protected virtual double GetSemivarianceCore(double distance, EmpiricalFunctionCoefficients coefficients)
        {
            return coefficients.Nugget + coefficients.Sill * GetSillSlopeCore(distance, coefficients.Range);
        }

        protected abstract double GetSillSlopeCore(double distance, double range);

        private double GetSemivariance(double distance)
        {
            return GetSemivarianceCore(distance, coefficients);
        }

        private double Distance(int index, double x, double y)
        {
            double dx = xs[index] - x;
            double dy = ys[index] - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private int[] GetNearestPoints(double x, double y)
        {
            int count = Math.Min(Math.Max(numberOfReferencedPoints, 1), xs.Length);
            int[] nearest = new int[count];
            double[] distances = new double[count];
            int found = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                double distance = Distance(i, x, y);
                if (found < count || distance < distances[found - 1])
                {
                    int position = found < count ? found++ : found - 1;
                    while (position > 0 && distances[position - 1] > distance)
                    {
                        distances[position] = distances[position - 1];
                        nearest[position] = nearest[position - 1];
                        position--;
                    }
                    distances[position] = distance;
                    nearest[position] = i;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Takes the model's points (or the grid definition's when the model has none) and fits
        /// the semivariogram to them, once for each set of points.
        /// </summary>
        internal void Fit(GridDefinition gridDefinition)
        {
            Dictionary<PointShape, double> source = points.Count > 0 ? points : gridDefinition.DataPoints;
            if (fitLock == null)
            {
                System.Threading.Interlocked.CompareExchange(ref fitLock, new object(), null);
            }
            lock (fitLock)
            {
                if (ReferenceEquals(fittedSource, source) && fittedCount == source.Count && coefficients != null)
                {
                    return;
                }

                if (source.Count < 3)
                {
                    throw new InvalidOperationException(ExceptionDescription.GridInterpolationModelDoesNotWork);
                }

                double[] newXs = new double[source.Count];
                double[] newYs = new double[source.Count];
                double[] newValues = new double[source.Count];
                int index = 0;
                foreach (KeyValuePair<PointShape, double> point in source)
                {
                    newXs[index] = point.Key.X;
                    newYs[index] = point.Key.Y;
                    newValues[index] = point.Value;
                    index++;
                }

                EmpiricalFunctionCoefficients newCoefficients = FitCoefficients(newXs, newYs, newValues);

                xs = newXs;
                ys = newYs;
                values = newValues;
                coefficients = newCoefficients;
                fittedSource = source;
                fittedCount = source.Count;
            }
        }

        /// <summary>
        /// Half the squared value difference of every pair of points, averaged in distance lags,
        /// against the model's semivariance, which is linear in sill and nugget: a weighted least
        /// squares fit of the two.
        /// </summary>
        private EmpiricalFunctionCoefficients FitCoefficients(double[] pointXs, double[] pointYs, double[] pointValues)
        {
            int count = pointXs.Length;
            double range = 0;
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    range = Math.Max(range, Math.Sqrt((pointXs[i] - pointXs[j]) * (pointXs[i] - pointXs[j]) + (pointYs[i] - pointYs[j]) * (pointYs[i] - pointYs[j])));
                }
            }
            if (range == 0)
            {
                throw new InvalidOperationException(ExceptionDescription.GridInterpolationModelDoesNotWork);
            }

            double[] lagDistances = new double[lagCount];
            double[] lagSemivariances = new double[lagCount];
            int[] lagPairs = new int[lagCount];
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    double distance = Math.Sqrt((pointXs[i] - pointXs[j]) * (pointXs[i] - pointXs[j]) + (pointYs[i] - pointYs[j]) * (pointYs[i] - pointYs[j]));
                    int lag = Math.Min((int)(distance / range * lagCount), lagCount - 1);
                    lagDistances[lag] += distance;
                    lagSemivariances[lag] += (pointValues[i] - pointValues[j]) * (pointValues[i] - pointValues[j]) / 2;
                    lagPairs[lag]++;
                }
            }

            EmpiricalFunctionCoefficients none = new EmpiricalFunctionCoefficients(range, 0, 0);
            EmpiricalFunctionCoefficients sillOnly = new EmpiricalFunctionCoefficients(range, 1, 0);
            EmpiricalFunctionCoefficients nuggetOnly = new EmpiricalFunctionCoefficients(range, 0, 1);
            double aa = 0, ab = 0, bb = 0, ag = 0, bg = 0;
            for (int lag = 0; lag < lagCount; lag++)
            {
                if (lagPairs[lag] == 0)
                {
                    continue;
                }
                double distance = lagDistances[lag] / lagPairs[lag];
                double offset = GetSemivarianceCore(distance, none);
                double a = GetSemivarianceCore(distance, sillOnly) - offset;
                double b = GetSemivarianceCore(distance, nuggetOnly) - offset;
                double g = lagSemivariances[lag] / lagPairs[lag] - offset;
                double weight = lagPairs[lag];
                aa += weight * a * a;
                ab += weight * a * b;
                bb += weight * b * b;
                ag += weight * a * g;
                bg += weight * b * g;
            }

            double determinant = aa * bb - ab * ab;
            if (Math.Abs(determinant) <= 1e-12 * Math.Max(aa * bb, double.Epsilon) || double.IsNaN(determinant))
            {
                throw new InvalidOperationException(ExceptionDescription.GridInterpolationModelDoesNotWork);
            }

            double sill = (ag * bb - bg * ab) / determinant;
            double nugget = (aa * bg - ab * ag) / determinant;
            return new EmpiricalFunctionCoefficients(range, sill, nugget);
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting of an n by n+1 augmented matrix; null
        /// when the system is singular.
        /// </summary>
        private static double[] Solve(double[,] matrix, int n)
        {
            double scale = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    scale = Math.Max(scale, Math.Abs(matrix[i, j]));
                }
            }

            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < n; row++)
                {
                    if (Math.Abs(matrix[row, column]) > Math.Abs(matrix[pivot, column]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(matrix[pivot, column]) <= 1e-12 * scale || double.IsNaN(matrix[pivot, column]))
                {
                    return null;
                }
                if (pivot != column)
                {
                    for (int j = 0; j <= n; j++)
                    {
                        double swap = matrix[column, j];
                        matrix[column, j] = matrix[pivot, j];
                        matrix[pivot, j] = swap;
                    }
                }
                for (int row = 0; row < n; row++)
                {
                    if (row == column)
                    {
                        continue;
                    }
                    double factor = matrix[row, column] / matrix[column, column];
                    if (factor == 0)
                    {
                        continue;
                    }
                    for (int j = column; j <= n; j++)
                    {
                        matrix[row, j] -= factor * matrix[column, j];
                    }
                }
            }

            double[] solution = new double[n];
            for (int i = 0; i < n; i++)
            {
                solution[i] = matrix[i, n] / matrix[i, i];
            }
            return solution;
        }
    }
}
