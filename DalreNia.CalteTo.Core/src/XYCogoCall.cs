/*
 * A traverse call that fixes one X/Y point: its computed line is two copies of that vertex,
 * whatever the start or backsight point. Coordinates are checked to be finite whenever they are
 * set, by a constructor or by loading a record. It writes "SP x y" when it is the point of
 * beginning and "XY x y" otherwise, and reads such records back after
 * CogoValidators.CheckPointCogoFileRecordIsValid has accepted them.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A call that places a fixed point, given in the call's SRID, independent of the start and
    /// backsight points.
    /// </summary>
    public class XYCogoCall : CogoCall
    {
        /// <summary>
        /// Defaults to the origin (0, 0).
        /// </summary>
        public XYCogoCall()
            : this(0, 0)
        {

        }

        public XYCogoCall(Vertex vertex)
            : this(vertex.X, vertex.Y)
        {

        }

        public XYCogoCall(PointShape point)
            : this(point.X, point.Y)
        {

        }

        public XYCogoCall(double x, double y)
        {
            CogoValidators.CheckParameterIsNotNull(new Vertex(x, y), "vertex");
            SetXY(x, y);
        }

        /// <summary>
        /// Both values are checked before either field changes, so a NaN y leaves the old x in
        /// place.
        /// </summary>
        private void SetXY(double x, double y)
        {
            CogoValidators.CheckDoubleIsValid(x, "X");
            CogoValidators.CheckDoubleIsValid(y, "y");

            this.x = x;
            this.y = y;
        }
        private double x;
        public double X
        {
            get
            {
                return x;
            }
        }

        private double y;
        public double Y
        {
            get
            {
                return y;
            }
        }

        protected override LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            Vertex vertex = new Vertex(x, y);
            // Two identical vertices give a zero-length line that still meets the two-vertex
            // minimum of CheckLineShapeIsValid; startPoint, backsightPoint and srid play no part.
            LineShape lineShape = new LineShape(new Collection<Vertex>() { vertex, vertex });

            return lineShape;
        }

        protected override string GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            if (IsPointOfBeginning)
            {
                // Formatted with the invariant culture. The record pattern accepts only digits,
                // signs, '.', 'e' and 'E'.
                return string.Format(CultureInfo.InvariantCulture, "SP {0} {1}", X, Y);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "XY {0} {1}", X, Y);
            }
        }

        protected override string GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            // Rounded to CogoCall.DefaultPrecision and formatted with the current culture, so this
            // text is for display only; with a precision of 2, X = 1.23456 shows as "1.23".
            return string.Format("{0}, {1}", System.Math.Round(X, CogoCall.DefaultPrecision), System.Math.Round(Y, CogoCall.DefaultPrecision));
        }

        protected override void LoadFromTraverseStringCore(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            // Null or blank text throws here, before the record check.
            CogoValidators.CheckStringIsNotNullOrEmpty(traverseString, "courseString");
            // The record text itself is passed as the parameter name, so error messages quote it.
            CogoValidators.CheckPointCogoFileRecordIsValid(traverseString, traverseString);

            string[] cogoParameterValueStrings = traverseString.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Index 1 is X and index 2 is Y; the record check has already parsed these same tokens
            // with the invariant culture, and any unit name after them is ignored.
            SetXY(double.Parse(cogoParameterValueStrings[1], CultureInfo.InvariantCulture), double.Parse(cogoParameterValueStrings[2], CultureInfo.InvariantCulture));
        }
    }
}
