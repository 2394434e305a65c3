/*
 * Checks arguments, shapes, features, numbers, enum values, the state of feature sources, layers,
 * rasters and canvases, files and WMS server offers, each with its own exception type and message.
 * Every enum check goes through CheckEnumIsDefined, and all four WMS checks go through
 * CheckNamesExist. The class holds no state: the state checks test a flag the caller reads from
 * its own object and passes in. They guard only at the moment of the call, so a caller must call
 * them before the step they protect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Argument and state checks: each throws when its condition fails and returns otherwise.
	/// Messages come from ExceptionDescription.
	/// </summary>
	internal static partial class Validators
	{
		/// <summary>
		/// Literal text rather than an ExceptionDescription entry; it can be passed as the message
		/// of the three-argument CheckParameterIsNotNull.
		/// </summary>
		internal const string SplitSectionParameterIsNullExceptionMessage = "The section or aliquot part to split must not be null.";

		internal static void CheckParameterIsNotNull(object objectToTest, string parameterName)
		{
			// Only null fails: an empty string or an empty collection passes this check.
			if (objectToTest == null)
			{
				throw new ArgumentNullException(parameterName, ExceptionDescription.ParameterIsNull);
			}
		}

		internal static void CheckParameterIsNotNull(object objectToTest, string parameterName, string message)
		{
			// Same test as the overload above, but the caller chooses the message.
			if (objectToTest == null)
			{
				throw new ArgumentNullException(parameterName, message);
			}
		}

		internal static void CheckParameterIsNotNullOrEmpty(string stringToTest, string parameterName)
		{
			// Null is tested first, so null raises ArgumentNullException and "" raises
			// ArgumentException; whitespace such as "  " has Length 2 and passes.
			CheckParameterIsNotNull(stringToTest, parameterName);
			if (stringToTest.Length == 0)
			{
				throw new ArgumentException(ExceptionDescription.ParameterIsEmpty, parameterName);
			}
		}

		internal static void CheckConnectStringIsNotNull(string connectionString)
		{
			// Both null and "" raise ArgumentNullException here, unlike
			// CheckParameterIsNotNullOrEmpty, which raises ArgumentException for "".
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new ArgumentNullException("connectionString", ExceptionDescription.ConnectionStringCannotBeNull);
			}
		}

		internal static void CheckIEnumerableIsEmptyOrNull(IEnumerable enumerable)
		{
			// One MoveNext is enough to tell an empty sequence, so a lazily built sequence runs
			// only up to its first item. The exception names no parameter.
			if (enumerable == null || !enumerable.GetEnumerator().MoveNext())
			{
				throw new ArgumentException(ExceptionDescription.IEnumerableIsEmptyOrNull);
			}
		}

		internal static void CheckIfTypeIsCorrect(object objectToTest, Type expectedType, string parameterName)
		{
			// A null object passes. IsInstanceOfType also accepts derived types and types that
			// implement expectedType when it is an interface.
			if (objectToTest != null && !expectedType.IsInstanceOfType(objectToTest))
			{
				throw new ArgumentException(ExceptionDescription.ReturnTypeNotCorrect, parameterName);
			}
		}

		/// <summary>
		/// A shape is valid when it is made up well enough to work with (see BaseShape.Validate).
		/// </summary>
		internal static void CheckParameterIsValid(BaseShape shape, string parameterName)
		{
			CheckParameterIsNotNull(shape, parameterName);
			// Only the Simple validation mode is applied; a shape that passes here can still fail
			// a stricter mode.
			if (!shape.Validate(ShapeValidationMode.Simple).IsValid)
			{
				throw new ArgumentException(ExceptionDescription.ParameterIsInvalid, parameterName);
			}
		}

		/// <summary>
		/// A feature is valid when it has a shape.
		/// </summary>
		internal static void CheckParameterIsValid(Feature feature, string parameterName)
		{
			// The test is Feature.IsValid itself, so what counts as valid follows that method.
			if (!feature.IsValid())
			{
				throw new ArgumentException(ExceptionDescription.ParameterIsInvalid, parameterName);
			}
		}

		internal static void CheckFeatureIsValid(Feature feature)
		{
			// Same test as CheckParameterIsValid(Feature), but with the FeatureIsNotValid message
			// and the parameter name fixed as "feature".
			if (!feature.IsValid())
			{
				throw new ArgumentException(ExceptionDescription.FeatureIsNotValid, "feature");
			}
		}

		internal static void CheckShapeIsValidForOperation(BaseShape shape)
		{
			CheckParameterIsNotNull(shape, "shape");
			ShapeValidationResult result = shape.Validate(ShapeValidationMode.Simple);
			if (!result.IsValid)
			{
				// The validation errors are appended to the message after a space, so the
				// exception says why the shape failed.
				throw new InvalidOperationException(ExceptionDescription.ShapeIsInvalidForOperation + " " + result.ValidationErrors);
			}
		}

		internal static void CheckShapeIsAreaBaseShape(BaseShape shape)
		{
			// Null is not AreaBaseShape, so null raises ArgumentException here, not
			// ArgumentNullException; the parameter name is always "targetShape".
			if (!(shape is AreaBaseShape))
			{
				throw new ArgumentException(ExceptionDescription.TargetShapeIsNotValidType, "targetShape");
			}
		}

		internal static void CheckShapeIsLineBaseShape(BaseShape shape)
		{
			// Same as the area check: null fails as a wrong type, reported under "targetShape".
			if (!(shape is LineBaseShape))
			{
				throw new ArgumentException(ExceptionDescription.TargetShapeIsNotValidType, "targetShape");
			}
		}

		internal static void CheckFeatureColumnValueContainsColon(string columnValue, string parameterName)
		{
			// The colon may be anywhere: "a:b" and ":" pass, "ab" fails, and null fails with
			// ArgumentException.
			if (columnValue == null || !columnValue.Contains(":"))
			{
				throw new ArgumentException(ExceptionDescription.FeatureColumnValueDoesNotContainColon, parameterName);
			}
		}

		internal static void CheckParameterIdsIsIntergers(IEnumerable<string> ids, string parameterName)
		{
			CheckParameterIsNotNull(ids, parameterName);
			int value;
			// An empty sequence passes. int.TryParse with its default styles accepts "-3" and " 7
			// ", but rejects "1.5", "" and null, and also "3000000000", which overflows int.
			if (ids.Any(id => !int.TryParse(id, out value)))
			{
				throw new ArgumentException(ExceptionDescription.ParameterIdsIsNotIntegers, parameterName);
			}
		}

		internal static void CheckValueIsBiggerThanZero(double value, string parameterName)
		{
			// Written as !(value > 0) so that NaN fails as well as 0 and negatives; positive
			// infinity passes.
			if (!(value > 0))
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.TheValueShouldBeGreaterThanZero);
			}
		}

		internal static void CheckCellWidth(double value, string parameterName)
		{
			// Same test as CheckValueIsBiggerThanZero, with its own message: 0, negatives and NaN
			// all throw.
			if (!(value > 0))
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.CellWidthLessThanZero);
			}
		}

		/// <summary>
		/// The value must be above the minimum (IncludeValue allows it to equal the minimum).
		/// </summary>
		internal static void CheckIfInputValueIsBiggerThan(double value, string parameterName, double minValue, RangeCheckingInclusion inclusion)
		{
			// Example with minValue 0: a value of 0 passes with IncludeValue and throws with any
			// other inclusion; every inclusion but IncludeValue counts as exclusive. NaN fails
			// both comparisons.
			bool isValid = inclusion == RangeCheckingInclusion.IncludeValue ? value >= minValue : value > minValue;
			if (!isValid)
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.DoubleOutOfRange);
			}
		}

		internal static void CheckIfInputValueIsInRange(double value, string parameterName, double minValue, RangeCheckingInclusion minInclusion, double maxValue, RangeCheckingInclusion maxInclusion)
		{
			// Each end is judged on its own. Example with 0 inclusive and 100 exclusive: 0 and
			// 99.9 pass, 100 and -0.1 throw.
			bool aboveMin = minInclusion == RangeCheckingInclusion.IncludeValue ? value >= minValue : value > minValue;
			bool belowMax = maxInclusion == RangeCheckingInclusion.IncludeValue ? value <= maxValue : value < maxValue;
			if (!aboveMin || !belowMax)
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.DoubleOutOfRange);
			}
		}

		internal static void CheckGeographyUnitIsValid(GeographyUnit unit, string parameterName)
		{
			CheckEnumIsDefined(unit, parameterName);
		}

		internal static void CheckGoogleMapUnit(GeographyUnit unit, string parameterName)
		{
			// Only GeographyUnit.Meter is accepted; every other unit throws.
			if (unit != GeographyUnit.Meter)
			{
				throw new ArgumentException(ExceptionDescription.GeographicUnitNotValidWithGoogle, parameterName);
			}
		}

		internal static void CheckDistanceUnitIsValid(DistanceUnit unit, string parameterName)
		{
			CheckEnumIsDefined(unit, parameterName);
		}

		internal static void CheckAreaUnitIsValid(AreaUnit unit, string parameterName)
		{
			CheckEnumIsDefined(unit, parameterName);
		}

		internal static void CheckRingOrderIsValid(RingOrder ringOrder, string parameterName)
		{
			CheckEnumIsDefined(ringOrder, parameterName);
		}

		internal static void CheckWkbByteOrderIsValid(WkbByteOrder byteOrder, string parameterName)
		{
			CheckEnumIsDefined(byteOrder, parameterName);
		}

		internal static void CheckBufferCapStyleIsValid(BufferCapType bufferCapType, string parameterName)
		{
			CheckEnumIsDefined(bufferCapType, parameterName);
		}

		internal static void CheckShapeValidationModeIsValid(ShapeValidationMode validationMode, string parameterName)
		{
			CheckEnumIsDefined(validationMode, parameterName);
		}

		internal static void CheckReturningColumnNamesTypeIsValid(ReturningColumnsType returningColumnsType, string parameterName)
		{
			CheckEnumIsDefined(returningColumnsType, parameterName);
		}

		internal static void CheckQueryTypeIsValid(QueryType queryType, string parameterName)
		{
			CheckEnumIsDefined(queryType, parameterName);
		}

		internal static void CheckSpatialDataTypeIsValid(SpatialDataType spatialDataType, string parameterName)
		{
			CheckEnumIsDefined(spatialDataType, parameterName);
		}

		internal static void CheckBuildIndexModeIsValid(BuildIndexMode buildIndexMode, string parameterName)
		{
			CheckEnumIsDefined(buildIndexMode, parameterName);
		}

		internal static void CheckRebuildRecordIdModeIsValid(BuildRecordIdMode buildRecordIdMode, string parameterName)
		{
			CheckEnumIsDefined(buildRecordIdMode, parameterName);
		}

		internal static void CheckOverwriteModeIsValid(OverwriteMode overwriteMode, string parameterName)
		{
			CheckEnumIsDefined(overwriteMode, parameterName);
		}

		internal static void CheckRestrictionModeIsValid(RestrictionMode restrictionMode, string parameterName)
		{
			CheckEnumIsDefined(restrictionMode, parameterName);
		}

		internal static void CheckRestrictionStyleIsValid(RestrictionStyle restrictionStyle, string parameterName)
		{
			CheckEnumIsDefined(restrictionStyle, parameterName);
		}

		private static void CheckEnumIsDefined(Enum value, string parameterName)
		{
			// Enum.IsDefined is applied to the runtime type of the boxed value. An integer cast to
			// the enum that no member declares, such as (RingOrder)99, throws, and so does a
			// combination of flag values that has no name of its own.
			if (!Enum.IsDefined(value.GetType(), value))
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.EnumerationOutOfRange);
			}
		}

		internal static void CheckFeatureSourceIsOpen(bool isOpen)
		{
			// This check and the other state checks below test a flag the caller supplies; they
			// read nothing from the object themselves.
			if (!isOpen)
			{
				throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsNotOpen);
			}
		}

		internal static void CheckFeatureSourceIsInTransaction(bool isInTransaction)
		{
			if (!isInTransaction)
			{
				throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsNotInTransaction);
			}
		}

		internal static void CheckFeatureSourceIsAlreadyInTransaction(bool isInTransaction)
		{
			// Inverted test: throws when a transaction is already open.
			if (isInTransaction)
			{
				throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsAlreadyInTransaction);
			}
		}

		internal static void CheckFeatureSourceIsEditable(bool isEditable)
		{
			if (!isEditable)
			{
				throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsNotEditable);
			}
		}

		internal static void CheckFeatureSourceCanExecuteSqlQuery(bool canExecuteSqlQuery)
		{
			// Missing capabilities raise NotSupportedException, while the state checks raise
			// InvalidOperationException.
			if (!canExecuteSqlQuery)
			{
				throw new NotSupportedException(ExceptionDescription.FeatureSourceCanNotExecuteSqlQuery);
			}
		}

		internal static void CheckCanModifyColumnStructure(bool canModifyColumnStructure)
		{
			if (!canModifyColumnStructure)
			{
				throw new NotSupportedException(ExceptionDescription.FeatureSourceCanNotModifyColumn);
			}
		}

		internal static void CheckRasterSourceIsOpen(bool isOpen)
		{
			if (!isOpen)
			{
				throw new InvalidOperationException(ExceptionDescription.ImageSourceIsNotOpen);
			}
		}

		internal static void CheckRasterSourceHasProjectionText(bool hasProjectionText)
		{
			if (!hasProjectionText)
			{
				throw new InvalidOperationException(ExceptionDescription.RasterSourceNotContainsProjectionInformation);
			}
		}

		internal static void CheckLayerIsOpened(bool isOpen)
		{
			if (!isOpen)
			{
				throw new InvalidOperationException(ExceptionDescription.CheckLayerIsOpened);
			}
		}

		internal static void CheckLayerHasBoundingBox(bool hasBoundingBox)
		{
			if (!hasBoundingBox)
			{
				throw new InvalidOperationException(ExceptionDescription.LayerDoesNotHaveBoundingBox);
			}
		}

		internal static void CheckIsOpenedWhenCloneDeep(bool isOpen)
		{
			// Inverted test: throws when the object is open.
			if (isOpen)
			{
				throw new InvalidOperationException(ExceptionDescription.CheckIsOpenedWhenCloneDeep);
			}
		}

		internal static void CheckGeoCanvasIsInDrawing(bool isDrawing)
		{
			if (!isDrawing)
			{
				throw new InvalidOperationException(ExceptionDescription.GeocanvasIsNotInDrawing);
			}
		}

		internal static void CheckSpatialIndexIsDeletable(bool canDelete)
		{
			if (!canDelete)
			{
				throw new InvalidOperationException(ExceptionDescription.SpatialIndexIsNotRemovable);
			}
		}

		internal static void CheckShapeIsWriteable(ShapeFileReadWriteMode readWriteMode)
		{
			// Any mode other than ReadWrite throws, with the same message as a feature source that
			// is not editable.
			if (readWriteMode != ShapeFileReadWriteMode.ReadWrite)
			{
				throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsNotEditable);
			}
		}

		/// <summary>
		/// The Proj4 parameters must give longitude and latitude on WGS 84 (EPSG 4326).
		/// </summary>
		internal static void CheckExternalProjectionParametersStringIsEPSG4236(string projectionParameters, string parameterName)
		{
			// Null becomes "", and the text is lowercased with spaces removed, so "+proj=longlat
			// +datum=WGS84" becomes "+proj=longlat+datum=wgs84" and both substrings are found.
			string parameters = (projectionParameters ?? string.Empty).ToLowerInvariant().Replace(" ", string.Empty);
			bool isLongLat = parameters.Contains("+proj=longlat") || parameters.Contains("+proj=latlong");
			bool isWgs84 = parameters.Contains("+datum=wgs84") || parameters.Contains("+ellps=wgs84");
			// Passes when a long-lat projection and WGS 84 are both named, or when "epsg:4326"
			// appears anywhere, as in "+init=epsg:4326". Example: "+proj=longlat +ellps=GRS80"
			// throws, and null or "" throws too.
			if (!(isLongLat && isWgs84) && !parameters.Contains("epsg:4326"))
			{
				throw new ArgumentException(ExceptionDescription.ExternalProjectionParametersStringIsNotEPSG4326, parameterName);
			}
		}

		internal static void CheckFileIsExist(string pathFileName)
		{
			// File.Exists is also false for a directory, for a malformed path and for a file the
			// caller may not access, so each of these raises FileNotFoundException.
			if (!File.Exists(pathFileName))
			{
				throw new FileNotFoundException(ExceptionDescription.FileIsNotExist, pathFileName);
			}
		}

		internal static void CheckFileIsNotExist(string pathFileName)
		{
			if (File.Exists(pathFileName))
			{
				// The parameter name is always "pathFileName", whatever the caller's parameter is
				// called.
				throw new ArgumentException(ExceptionDescription.FileAlreadyExists, "pathFileName");
			}
		}

		internal static void CheckShapeFileNameIsValid(string shapePathFileName, string parameterName)
		{
			CheckParameterIsNotNullOrEmpty(shapePathFileName, parameterName);
			// GetExtension returns the last extension with its dot: "roads.SHP" passes, while
			// "roads.shp.bak" and "roads" throw.
			if (!string.Equals(Path.GetExtension(shapePathFileName), ".shp", StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(ExceptionDescription.ShapeFileNameIsInvalid, parameterName);
			}
		}

		/// <summary>
		/// The extensions of the image formats GDI+ reads: bmp, gif, jpeg, png and tiff.
		/// </summary>
		internal static void CheckFileIsSupportedByCommonImageSources(string extension)
		{
			string[] supported = new string[] { ".bmp", ".gif", ".jpg", ".jpeg", ".jpe", ".png", ".tif", ".tiff" };
			// The extension must carry its leading dot, as Path.GetExtension returns it: ".PNG"
			// passes, while "png" and null throw NotSupportedException.
			if (extension == null || !supported.Contains(extension.ToLowerInvariant()))
			{
				throw new NotSupportedException(ExceptionDescription.FileIsSupportedByCommonImageSource);
			}
		}

		internal static void CheckUriIsValid(Uri uri)
		{
			// A relative Uri fails as well as null, and both raise ArgumentException, not
			// ArgumentNullException.
			if (uri == null || !uri.IsAbsoluteUri)
			{
				throw new ArgumentException(ExceptionDescription.UriNotValid, "uri");
			}
		}

		internal static void CheckWmsLayerExists(IEnumerable<string> activeLayerNames, IEnumerable<string> serverLayerNames, string serverUri)
		{
			CheckNamesExist(activeLayerNames, serverLayerNames, ExceptionDescription.WmsLayerDoesNotExists, serverUri);
		}

		internal static void CheckWmsStyleExists(IEnumerable<string> activeStyleNames, IEnumerable<string> serverStyleNames, string serverUri)
		{
			CheckNamesExist(activeStyleNames, serverStyleNames, ExceptionDescription.WmsStyleDoesNotExists, serverUri);
		}

		internal static void CheckWmsImageFormat(string outputFormat, IEnumerable<string> serverOutputFormats, string serverUri)
		{
			// The single format is wrapped in a one-item array so that it goes through the same
			// helper as the name lists.
			CheckNamesExist(new string[] { outputFormat }, serverOutputFormats, ExceptionDescription.WmsServerNotSupportFormat, serverUri);
		}

		internal static void CheckWmsCRSExists(string crs, IEnumerable<string> serverCrss, string serverUri)
		{
			CheckNamesExist(new string[] { crs }, serverCrss, ExceptionDescription.WmsCRSNotSupport, serverUri);
		}

		/// <summary>
		/// Every requested name (compared without regard to case) must be one the server offers;
		/// empty names are not checked.
		/// </summary>
		private static void CheckNamesExist(IEnumerable<string> requestedNames, IEnumerable<string> serverNames, string message, string serverUri)
		{
			// When either list is null the check is skipped, so nothing throws.
			if (requestedNames == null || serverNames == null)
			{
				return;
			}
			foreach (string name in requestedNames)
			{
				// Empty or null requested names are skipped, so an empty output format or CRS
				// passes. The match ignores case: "LAYER1" matches "layer1".
				if (!string.IsNullOrEmpty(name) && !serverNames.Contains(name, StringComparer.OrdinalIgnoreCase))
				{
					// The exception's parameter name is the missing name itself, and the server
					// URI follows the message after a space when one is given.
					throw new ArgumentException(string.IsNullOrEmpty(serverUri) ? message : message + " " + serverUri, name);
				}
			}
		}
	}
}
