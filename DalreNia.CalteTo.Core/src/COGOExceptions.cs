/*
 * Maps each message name used by the COGO checks to a resource string, one read-only property per
 * message, and each read calls the resource getter again. Most names match their resource entry,
 * but seven read an entry of another name, and the property name states the condition that passes
 * while the text describes the failure.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The messages of the exceptions thrown by the survey (COGO) calls and their checks. They
    /// are read from ExceptionDescription, and the number check from COGOToolResources.
    /// </summary>
    internal static class COGOExceptions
    {
        internal static string ArcAndChordLengthISValid
        {
            get { return ExceptionDescription.ArcAndChordLengthISValid; }
        }

        internal static string DegreeIsValidQuadrantBearing
        {
            get { return ExceptionDescription.DegreeIsValidQuadrantBearing; }
        }

        internal static string DirectionIsValid
        {
            get { return ExceptionDescription.DirectionIsValid; }
        }

        internal static string DirectionParameterIsInValid
        {
            get { return ExceptionDescription.DirectionParameterIsInValid; }
        }

        /// <summary>
        /// Named for the passing condition but returns DoubleOutOfRange, the text for a number
        /// outside its allowed range.
        /// </summary>
        internal static string DoubleIsValid
        {
            get { return ExceptionDescription.DoubleOutOfRange; }
        }

        internal static string LineShapeHasAtLeastOneVertex
        {
            get { return ExceptionDescription.LineShapeHasAtLeastOneVertex; }
        }

        internal static string LineShapeIsValid
        {
            get { return ExceptionDescription.LineShapeIsValid; }
        }

        internal static string NonTangentCurveCogoFileRecordIsValid
        {
            get { return ExceptionDescription.NonTangentCurveCogoFileRecordIsValid; }
        }

        /// <summary>
        /// Reads ParameterIsEmpty, the text for an empty argument.
        /// </summary>
        internal static string ParameterIsNotEmpty
        {
            get { return ExceptionDescription.ParameterIsEmpty; }
        }

        /// <summary>
        /// Reads ParameterIsNull, the text for a null argument.
        /// </summary>
        internal static string ParameterIsNotNull
        {
            get { return ExceptionDescription.ParameterIsNull; }
        }

        internal static string PointCogoFileRecordIsValid
        {
            get { return ExceptionDescription.PointCogoFileRecordIsValid; }
        }

        /// <summary>
        /// The resource class lives in DalreNia.CalteTo.Properties, so it is named in full here.
        /// </summary>
        internal static string StringCanConvertToDouble
        {
            get { return DalreNia.CalteTo.Properties.COGOToolResources.ShouldBeDouble; }
        }

        internal static string StringIsValidDecimalDegreeValue
        {
            get { return ExceptionDescription.StringIsValidDecimalDegreeValue; }
        }

        internal static string ValueIsCanNotEqualPolar
        {
            get { return ExceptionDescription.ValueIsCanNotEqualPolar; }
        }

        internal static string ValueIsValidForSpecificedUnit
        {
            get { return ExceptionDescription.ValueIsValidForSpecificedUnit; }
        }

        /// <summary>
        /// Latitude and longitude have separate range messages, each read from its own OutOfRange
        /// entry.
        /// </summary>
        internal static string ValueIsValidLatitudeForDecimalDegreeUnit
        {
            get { return ExceptionDescription.DecimalDegreeLatitudeOutOfRange; }
        }

        internal static string ValueIsValidlongitudeForDecimalDegreeUnit
        {
            get { return ExceptionDescription.DecimalDegreeLongitudeOutOfRange; }
        }

        /// <summary>
        /// Returns the general greater-than-zero text rather than one about vertices.
        /// </summary>
        internal static string VertexCountIsValid
        {
            get { return ExceptionDescription.TheValueShouldBeGreaterThanZero; }
        }
    }
}
