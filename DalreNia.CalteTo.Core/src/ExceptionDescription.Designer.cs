namespace DalreNia.CalteTo.Core {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class ExceptionDescription {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionDescription() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DalreNia.CalteTo.Properties.ExceptionDescription", typeof(ExceptionDescription).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AddTransactionError {
            get {
                return ResourceManager.GetString("AddTransactionError", resourceCulture);
            }
        }
        
        internal static string ArcAndChordLengthISValid {
            get {
                return ResourceManager.GetString("ArcAndChordLengthISValid", resourceCulture);
            }
        }
        
        internal static string BothIconFilePathAndIconImageAreInvalid {
            get {
                return ResourceManager.GetString("BothIconFilePathAndIconImageAreInvalid", resourceCulture);
            }
        }
        
        internal static string CadDllNotExists {
            get {
                return ResourceManager.GetString("CadDllNotExists", resourceCulture);
            }
        }
        
        internal static string CellHeightLessThanZero {
            get {
                return ResourceManager.GetString("CellHeightLessThanZero", resourceCulture);
            }
        }
        
        internal static string CellWidthLessThanZero {
            get {
                return ResourceManager.GetString("CellWidthLessThanZero", resourceCulture);
            }
        }
        
        internal static string CheckIsOpenedWhenCloneDeep {
            get {
                return ResourceManager.GetString("CheckIsOpenedWhenCloneDeep", resourceCulture);
            }
        }
        
        internal static string CheckLayerIsOpened {
            get {
                return ResourceManager.GetString("CheckLayerIsOpened", resourceCulture);
            }
        }
        
        internal static string CheckMapEngineCurrentExtentIsNotValid {
            get {
                return ResourceManager.GetString("CheckMapEngineCurrentExtentIsNotValid", resourceCulture);
            }
        }
        
        internal static string ClassBreakNumberShouldBeGreaterThanOne {
            get {
                return ResourceManager.GetString("ClassBreakNumberShouldBeGreaterThanOne", resourceCulture);
            }
        }
        
        internal static string ClassBreaksIsValid {
            get {
                return ResourceManager.GetString("ClassBreaksIsValid", resourceCulture);
            }
        }
        
        internal static string ColorDoesNotExist {
            get {
                return ResourceManager.GetString("ColorDoesNotExist", resourceCulture);
            }
        }
        
        internal static string ColumnNumberExceedTotalRowCount {
            get {
                return ResourceManager.GetString("ColumnNumberExceedTotalRowCount", resourceCulture);
            }
        }
        
        internal static string CommonImageSourceIsAlreadyOpen {
            get {
                return ResourceManager.GetString("CommonImageSourceIsAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string ConnectionStringCannotBeNull {
            get {
                return ResourceManager.GetString("ConnectionStringCannotBeNull", resourceCulture);
            }
        }
        
        internal static string CreateShapeFileFailed {
            get {
                return ResourceManager.GetString("CreateShapeFileFailed", resourceCulture);
            }
        }
        
        internal static string CurrentExtentNotAssigned {
            get {
                return ResourceManager.GetString("CurrentExtentNotAssigned", resourceCulture);
            }
        }
        
        internal static string CustomImageSizeIsNull {
            get {
                return ResourceManager.GetString("CustomImageSizeIsNull", resourceCulture);
            }
        }
        
        internal static string DateTimeBeyondFileSupportLife {
            get {
                return ResourceManager.GetString("DateTimeBeyondFileSupportLife", resourceCulture);
            }
        }
        
        internal static string DbfColumnDoesNotExist {
            get {
                return ResourceManager.GetString("DbfColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string DbfColumnIsTooLong {
            get {
                return ResourceManager.GetString("DbfColumnIsTooLong", resourceCulture);
            }
        }
        
        internal static string DbfColumnsIsEmpty {
            get {
                return ResourceManager.GetString("DbfColumnsIsEmpty", resourceCulture);
            }
        }
        
        internal static string DbfValueIsTooLong {
            get {
                return ResourceManager.GetString("DbfValueIsTooLong", resourceCulture);
            }
        }
        
        internal static string DecimalDegreeLatitudeOutOfRange {
            get {
                return ResourceManager.GetString("DecimalDegreeLatitudeOutOfRange", resourceCulture);
            }
        }
        
        internal static string DecimalDegreeLongitudeOutOfRange {
            get {
                return ResourceManager.GetString("DecimalDegreeLongitudeOutOfRange", resourceCulture);
            }
        }
        
        internal static string DecimalDegreeSecondsStringNull {
            get {
                return ResourceManager.GetString("DecimalDegreeSecondsStringNull", resourceCulture);
            }
        }
        
        internal static string DecimalLengthInValidForStringColumnType {
            get {
                return ResourceManager.GetString("DecimalLengthInValidForStringColumnType", resourceCulture);
            }
        }
        
        internal static string DefaultAndCustomStyleDuplicate {
            get {
                return ResourceManager.GetString("DefaultAndCustomStyleDuplicate", resourceCulture);
            }
        }
        
        internal static string DefaultAndCustomStyleDuplicateForRestrictedLayer {
            get {
                return ResourceManager.GetString("DefaultAndCustomStyleDuplicateForRestrictedLayer", resourceCulture);
            }
        }
        
        internal static string DegreeIsValidQuadrantBearing {
            get {
                return ResourceManager.GetString("DegreeIsValidQuadrantBearing", resourceCulture);
            }
        }
        
        internal static string DegreesMinutesSecondsInputError {
            get {
                return ResourceManager.GetString("DegreesMinutesSecondsInputError", resourceCulture);
            }
        }
        
        internal static string DeleteTransactionError {
            get {
                return ResourceManager.GetString("DeleteTransactionError", resourceCulture);
            }
        }
        
        internal static string DirectionIsValid {
            get {
                return ResourceManager.GetString("DirectionIsValid", resourceCulture);
            }
        }
        
        internal static string DirectionParameterIsInValid {
            get {
                return ResourceManager.GetString("DirectionParameterIsInValid", resourceCulture);
            }
        }
        
        internal static string DoubleOutOfRange {
            get {
                return ResourceManager.GetString("DoubleOutOfRange", resourceCulture);
            }
        }
        
        internal static string EditingNotSupported {
            get {
                return ResourceManager.GetString("EditingNotSupported", resourceCulture);
            }
        }
        
        internal static string EllipseIsNotValid {
            get {
                return ResourceManager.GetString("EllipseIsNotValid", resourceCulture);
            }
        }
        
        internal static string EntryPointInvalid {
            get {
                return ResourceManager.GetString("EntryPointInvalid", resourceCulture);
            }
        }
        
        internal static string EnumerationOutOfRange {
            get {
                return ResourceManager.GetString("EnumerationOutOfRange", resourceCulture);
            }
        }
        
        internal static string EvalNotInstall {
            get {
                return ResourceManager.GetString("EvalNotInstall", resourceCulture);
            }
        }
        
        internal static string EvaluationExpired {
            get {
                return ResourceManager.GetString("EvaluationExpired", resourceCulture);
            }
        }
        
        internal static string ExtentNotIntersectsWithBoundingBox {
            get {
                return ResourceManager.GetString("ExtentNotIntersectsWithBoundingBox", resourceCulture);
            }
        }
        
        internal static string ExternalProjectionParametersStringIsNotEPSG4326 {
            get {
                return ResourceManager.GetString("ExternalProjectionParametersStringIsNotEPSG4326", resourceCulture);
            }
        }
        
        internal static string FeatureCollectionIsEmpty {
            get {
                return ResourceManager.GetString("FeatureCollectionIsEmpty", resourceCulture);
            }
        }
        
        internal static string FeatureColumnValueDoesNotContainColon {
            get {
                return ResourceManager.GetString("FeatureColumnValueDoesNotContainColon", resourceCulture);
            }
        }
        
        internal static string FeatureIsInvalidInThisStyle {
            get {
                return ResourceManager.GetString("FeatureIsInvalidInThisStyle", resourceCulture);
            }
        }
        
        internal static string FeatureIsNotValid {
            get {
                return ResourceManager.GetString("FeatureIsNotValid", resourceCulture);
            }
        }
        
        internal static string FeatureSourceCanNotExecuteSqlQuery {
            get {
                return ResourceManager.GetString("FeatureSourceCanNotExecuteSqlQuery", resourceCulture);
            }
        }
        
        internal static string FeatureSourceCanNotModifyColumn {
            get {
                return ResourceManager.GetString("FeatureSourceCanNotModifyColumn", resourceCulture);
            }
        }
        
        internal static string FeatureSourceCollectionIsEmpty {
            get {
                return ResourceManager.GetString("FeatureSourceCollectionIsEmpty", resourceCulture);
            }
        }
        
        internal static string FeatureSourceColumnCollectionIsEmpty {
            get {
                return ResourceManager.GetString("FeatureSourceColumnCollectionIsEmpty", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsAlreadyInTransaction {
            get {
                return ResourceManager.GetString("FeatureSourceIsAlreadyInTransaction", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsAlreadyOpen {
            get {
                return ResourceManager.GetString("FeatureSourceIsAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsInTransaction {
            get {
                return ResourceManager.GetString("FeatureSourceIsInTransaction", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsNotEditable {
            get {
                return ResourceManager.GetString("FeatureSourceIsNotEditable", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsNotInTransaction {
            get {
                return ResourceManager.GetString("FeatureSourceIsNotInTransaction", resourceCulture);
            }
        }
        
        internal static string FeatureSourceIsNotOpen {
            get {
                return ResourceManager.GetString("FeatureSourceIsNotOpen", resourceCulture);
            }
        }
        
        internal static string FieldNameIsNotInFeature {
            get {
                return ResourceManager.GetString("FieldNameIsNotInFeature", resourceCulture);
            }
        }
        
        internal static string FileAccessError {
            get {
                return ResourceManager.GetString("FileAccessError", resourceCulture);
            }
        }
        
        internal static string FileAlreadyExists {
            get {
                return ResourceManager.GetString("FileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string FileFormatIsWrong {
            get {
                return ResourceManager.GetString("FileFormatIsWrong", resourceCulture);
            }
        }
        
        internal static string FileGeoDatabaseDllNotExists {
            get {
                return ResourceManager.GetString("FileGeoDatabaseDllNotExists", resourceCulture);
            }
        }
        
        internal static string FileIsNotExist {
            get {
                return ResourceManager.GetString("FileIsNotExist", resourceCulture);
            }
        }
        
        internal static string FileIsSupportedByCommonImageSource {
            get {
                return ResourceManager.GetString("FileIsSupportedByCommonImageSource", resourceCulture);
            }
        }
        
        internal static string FileNotSupportedForSql {
            get {
                return ResourceManager.GetString("FileNotSupportedForSql", resourceCulture);
            }
        }
        
        internal static string FirstClassBreakValueError {
            get {
                return ResourceManager.GetString("FirstClassBreakValueError", resourceCulture);
            }
        }
        
        internal static string GdipLoadImageFromFileError {
            get {
                return ResourceManager.GetString("GdipLoadImageFromFileError", resourceCulture);
            }
        }
        
        internal static string GeoCacheIsNotOpen {
            get {
                return ResourceManager.GetString("GeoCacheIsNotOpen", resourceCulture);
            }
        }
        
        internal static string GeocanvasIsNotInDrawing {
            get {
                return ResourceManager.GetString("GeocanvasIsNotInDrawing", resourceCulture);
            }
        }
        
        internal static string GeographicUnitNotValidWithGoogle {
            get {
                return ResourceManager.GetString("GeographicUnitNotValidWithGoogle", resourceCulture);
            }
        }
        
        internal static string GeographicUnitNotValidWithOpenStreetMap {
            get {
                return ResourceManager.GetString("GeographicUnitNotValidWithOpenStreetMap", resourceCulture);
            }
        }
        
        internal static string GeoImageIsNotValid {
            get {
                return ResourceManager.GetString("GeoImageIsNotValid", resourceCulture);
            }
        }
        
        internal static string GeometriesInvalidExist {
            get {
                return ResourceManager.GetString("GeometriesInvalidExist", resourceCulture);
            }
        }
        
        internal static string GeometrytypeIsWrong {
            get {
                return ResourceManager.GetString("GeometrytypeIsWrong", resourceCulture);
            }
        }
        
        internal static string GettingSridNotSupported {
            get {
                return ResourceManager.GetString("GettingSridNotSupported", resourceCulture);
            }
        }
        
        internal static string GraphicsCanvasWidthHeightNotSet {
            get {
                return ResourceManager.GetString("GraphicsCanvasWidthHeightNotSet", resourceCulture);
            }
        }
        
        internal static string GridInterpolationModelDoesNotWork {
            get {
                return ResourceManager.GetString("GridInterpolationModelDoesNotWork", resourceCulture);
            }
        }
        
        internal static string GroupLayerIsEmpty {
            get {
                return ResourceManager.GetString("GroupLayerIsEmpty", resourceCulture);
            }
        }
        
        internal static string HtmlColorIsInvalid {
            get {
                return ResourceManager.GetString("HtmlColorIsInvalid", resourceCulture);
            }
        }
        
        internal static string IdColumnCannotBeNullOrEmpty {
            get {
                return ResourceManager.GetString("IdColumnCannotBeNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string IEnumerableIsEmptyOrNull {
            get {
                return ResourceManager.GetString("IEnumerableIsEmptyOrNull", resourceCulture);
            }
        }
        
        internal static string ImageInPointStyleCanNotBeNull {
            get {
                return ResourceManager.GetString("ImageInPointStyleCanNotBeNull", resourceCulture);
            }
        }
        
        internal static string ImageScaleShouldBiggerThanZero {
            get {
                return ResourceManager.GetString("ImageScaleShouldBiggerThanZero", resourceCulture);
            }
        }
        
        internal static string ImageSourceIsAlreadyOpen {
            get {
                return ResourceManager.GetString("ImageSourceIsAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string ImageSourceIsNotOpen {
            get {
                return ResourceManager.GetString("ImageSourceIsNotOpen", resourceCulture);
            }
        }
        
        internal static string IndexFileAlreadyExists {
            get {
                return ResourceManager.GetString("IndexFileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string IndexFileIsInvalid {
            get {
                return ResourceManager.GetString("IndexFileIsInvalid", resourceCulture);
            }
        }
        
        internal static string IndexFileNotExisted {
            get {
                return ResourceManager.GetString("IndexFileNotExisted", resourceCulture);
            }
        }
        
        internal static string InputGeometryTypeIsNotValid {
            get {
                return ResourceManager.GetString("InputGeometryTypeIsNotValid", resourceCulture);
            }
        }
        
        internal static string InvalidGeometryInMsSqlForSpatialQuery {
            get {
                return ResourceManager.GetString("InvalidGeometryInMsSqlForSpatialQuery", resourceCulture);
            }
        }
        
        internal static string InvalidOperationExceptionError {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionError", resourceCulture);
            }
        }
        
        internal static string InvalidOperationOnALockedVariable {
            get {
                return ResourceManager.GetString("InvalidOperationOnALockedVariable", resourceCulture);
            }
        }
        
        internal static string IsNotSupportedNowForProjection {
            get {
                return ResourceManager.GetString("IsNotSupportedNowForProjection", resourceCulture);
            }
        }
        
        internal static string ItemNotFoundInGeoCollectionByItem {
            get {
                return ResourceManager.GetString("ItemNotFoundInGeoCollectionByItem", resourceCulture);
            }
        }
        
        internal static string ItemNotFoundInGeoCollectionByKey {
            get {
                return ResourceManager.GetString("ItemNotFoundInGeoCollectionByKey", resourceCulture);
            }
        }
        
        internal static string JpegImageCompressionShouldBeBetweenZeroAndOneHundred {
            get {
                return ResourceManager.GetString("JpegImageCompressionShouldBeBetweenZeroAndOneHundred", resourceCulture);
            }
        }
        
        internal static string KeyColorIsNotSupported {
            get {
                return ResourceManager.GetString("KeyColorIsNotSupported", resourceCulture);
            }
        }
        
        internal static string LayerDoesNotHaveBoundingBox {
            get {
                return ResourceManager.GetString("LayerDoesNotHaveBoundingBox", resourceCulture);
            }
        }
        
        internal static string LayersTypeIsOutOfRange {
            get {
                return ResourceManager.GetString("LayersTypeIsOutOfRange", resourceCulture);
            }
        }
        
        internal static string LineShapeHasAtLeastOneVertex {
            get {
                return ResourceManager.GetString("LineShapeHasAtLeastOneVertex", resourceCulture);
            }
        }
        
        internal static string LineShapeIsValid {
            get {
                return ResourceManager.GetString("LineShapeIsValid", resourceCulture);
            }
        }
        
        internal static string MapEngineCurrentExtentIsNotValid {
            get {
                return ResourceManager.GetString("MapEngineCurrentExtentIsNotValid", resourceCulture);
            }
        }
        
        internal static string MapEngineCurrentExtentIsNull {
            get {
                return ResourceManager.GetString("MapEngineCurrentExtentIsNull", resourceCulture);
            }
        }
        
        internal static string MGRSInvalid {
            get {
                return ResourceManager.GetString("MGRSInvalid", resourceCulture);
            }
        }
        
        internal static string MrSidGeoImageSourceIsAlreadyOpen {
            get {
                return ResourceManager.GetString("MrSidGeoImageSourceIsAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string MrSidGeoImageSourceIsNotOpen {
            get {
                return ResourceManager.GetString("MrSidGeoImageSourceIsNotOpen", resourceCulture);
            }
        }
        
        internal static string MultiFieldNamesNotSupportedError {
            get {
                return ResourceManager.GetString("MultiFieldNamesNotSupportedError", resourceCulture);
            }
        }
        
        internal static string MultiLineCannotReorderForInputParams {
            get {
                return ResourceManager.GetString("MultiLineCannotReorderForInputParams", resourceCulture);
            }
        }
        
        internal static string MultiLineInvalidForReorder {
            get {
                return ResourceManager.GetString("MultiLineInvalidForReorder", resourceCulture);
            }
        }
        
        internal static string NonTangentCurveCogoFileRecordIsValid {
            get {
                return ResourceManager.GetString("NonTangentCurveCogoFileRecordIsValid", resourceCulture);
            }
        }
        
        internal static string NotAllValidLayersAreOpen {
            get {
                return ResourceManager.GetString("NotAllValidLayersAreOpen", resourceCulture);
            }
        }
        
        internal static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        internal static string NotSupportedFileType {
            get {
                return ResourceManager.GetString("NotSupportedFileType", resourceCulture);
            }
        }
        
        internal static string NotSupportedSqlQueryMode {
            get {
                return ResourceManager.GetString("NotSupportedSqlQueryMode", resourceCulture);
            }
        }
        
        internal static string NumberShouldBeByte {
            get {
                return ResourceManager.GetString("NumberShouldBeByte", resourceCulture);
            }
        }
        
        internal static string ParameterCanNotConvert {
            get {
                return ResourceManager.GetString("ParameterCanNotConvert", resourceCulture);
            }
        }
        
        internal static string ParameterIdsIsNotIntegers {
            get {
                return ResourceManager.GetString("ParameterIdsIsNotIntegers", resourceCulture);
            }
        }
        
        internal static string ParameterIsEmpty {
            get {
                return ResourceManager.GetString("ParameterIsEmpty", resourceCulture);
            }
        }
        
        internal static string ParameterIsInvalid {
            get {
                return ResourceManager.GetString("ParameterIsInvalid", resourceCulture);
            }
        }
        
        internal static string ParameterIsNull {
            get {
                return ResourceManager.GetString("ParameterIsNull", resourceCulture);
            }
        }
        
        internal static string ParameterIsTransparent {
            get {
                return ResourceManager.GetString("ParameterIsTransparent", resourceCulture);
            }
        }
        
        internal static string PointCogoFileRecordIsValid {
            get {
                return ResourceManager.GetString("PointCogoFileRecordIsValid", resourceCulture);
            }
        }
        
        internal static string PrinterLayerGeographyUnitDoesNotSupported {
            get {
                return ResourceManager.GetString("PrinterLayerGeographyUnitDoesNotSupported", resourceCulture);
            }
        }
        
        internal static string ProjectionInitializationError {
            get {
                return ResourceManager.GetString("ProjectionInitializationError", resourceCulture);
            }
        }
        
        internal static string ProjectionInternalGeographyIsUnknown {
            get {
                return ResourceManager.GetString("ProjectionInternalGeographyIsUnknown", resourceCulture);
            }
        }
        
        internal static string ProjectionIsNotOpen {
            get {
                return ResourceManager.GetString("ProjectionIsNotOpen", resourceCulture);
            }
        }
        
        internal static string RasterLayerDoesNotHaveProjectionInformation {
            get {
                return ResourceManager.GetString("RasterLayerDoesNotHaveProjectionInformation", resourceCulture);
            }
        }
        
        internal static string RasterProjectionNotImplemented {
            get {
                return ResourceManager.GetString("RasterProjectionNotImplemented", resourceCulture);
            }
        }
        
        internal static string RasterSourceNotContainsProjectionInformation {
            get {
                return ResourceManager.GetString("RasterSourceNotContainsProjectionInformation", resourceCulture);
            }
        }
        
        internal static string RebuildDbfFailed {
            get {
                return ResourceManager.GetString("RebuildDbfFailed", resourceCulture);
            }
        }
        
        internal static string RebuildIdxFailed {
            get {
                return ResourceManager.GetString("RebuildIdxFailed", resourceCulture);
            }
        }
        
        internal static string RebuildShapeFileFailed {
            get {
                return ResourceManager.GetString("RebuildShapeFileFailed", resourceCulture);
            }
        }
        
        internal static string RecordIsInvalid {
            get {
                return ResourceManager.GetString("RecordIsInvalid", resourceCulture);
            }
        }
        
        internal static string ReturnTypeNotCorrect {
            get {
                return ResourceManager.GetString("ReturnTypeNotCorrect", resourceCulture);
            }
        }
        
        internal static string ReturnValueIsNull {
            get {
                return ResourceManager.GetString("ReturnValueIsNull", resourceCulture);
            }
        }
        
        internal static string RingShapeIsInvalidForOperationVertexCountLessThan4 {
            get {
                return ResourceManager.GetString("RingShapeIsInvalidForOperationVertexCountLessThan4", resourceCulture);
            }
        }
        
        internal static string RotateNotSupported {
            get {
                return ResourceManager.GetString("RotateNotSupported", resourceCulture);
            }
        }
        
        internal static string RowNumberExceedTotalRowCount {
            get {
                return ResourceManager.GetString("RowNumberExceedTotalRowCount", resourceCulture);
            }
        }
        
        internal static string RtreeSpatialIndexIsNotOpen {
            get {
                return ResourceManager.GetString("RtreeSpatialIndexIsNotOpen", resourceCulture);
            }
        }
        
        internal static string ShapeFileBoundingBoxIsValid {
            get {
                return ResourceManager.GetString("ShapeFileBoundingBoxIsValid", resourceCulture);
            }
        }
        
        internal static string ShapefileFeatureSourceIdNotFromZero {
            get {
                return ResourceManager.GetString("ShapefileFeatureSourceIdNotFromZero", resourceCulture);
            }
        }
        
        internal static string ShapeFileInnerRingNotContainedInOuterRing {
            get {
                return ResourceManager.GetString("ShapeFileInnerRingNotContainedInOuterRing", resourceCulture);
            }
        }
        
        internal static string ShapeFileNameIsInvalid {
            get {
                return ResourceManager.GetString("ShapeFileNameIsInvalid", resourceCulture);
            }
        }
        
        internal static string ShapeIsInvalidForOperation {
            get {
                return ResourceManager.GetString("ShapeIsInvalidForOperation", resourceCulture);
            }
        }
        
        internal static string ShapeIsInvalidForValidation {
            get {
                return ResourceManager.GetString("ShapeIsInvalidForValidation", resourceCulture);
            }
        }
        
        internal static string ShapeTypeNotImplement {
            get {
                return ResourceManager.GetString("ShapeTypeNotImplement", resourceCulture);
            }
        }
        
        internal static string ShxFileIsNotOpen {
            get {
                return ResourceManager.GetString("ShxFileIsNotOpen", resourceCulture);
            }
        }
        
        internal static string SpatialIndexIsNotRemovable {
            get {
                return ResourceManager.GetString("SpatialIndexIsNotRemovable", resourceCulture);
            }
        }
        
        internal static string SqlTypesRequired {
            get {
                return ResourceManager.GetString("SqlTypesRequired", resourceCulture);
            }
        }
        
        internal static string SridIsInvalid {
            get {
                return ResourceManager.GetString("SridIsInvalid", resourceCulture);
            }
        }
        
        internal static string StreamIsNotWritable {
            get {
                return ResourceManager.GetString("StreamIsNotWritable", resourceCulture);
            }
        }
        
        internal static string StringIsNotBlank {
            get {
                return ResourceManager.GetString("StringIsNotBlank", resourceCulture);
            }
        }
        
        internal static string StringIsValidDecimalDegreeValue {
            get {
                return ResourceManager.GetString("StringIsValidDecimalDegreeValue", resourceCulture);
            }
        }
        
        internal static string TabIndexFileNotExisted {
            get {
                return ResourceManager.GetString("TabIndexFileNotExisted", resourceCulture);
            }
        }
        
        internal static string TargetShapeIsNotValidType {
            get {
                return ResourceManager.GetString("TargetShapeIsNotValidType", resourceCulture);
            }
        }
        
        internal static string TheFieldTtypeShouldBeNumeric {
            get {
                return ResourceManager.GetString("TheFieldTtypeShouldBeNumeric", resourceCulture);
            }
        }
        
        internal static string TheFormatOfImageIsNotSupported {
            get {
                return ResourceManager.GetString("TheFormatOfImageIsNotSupported", resourceCulture);
            }
        }
        
        internal static string TheValueShouldBeGreaterThanZero {
            get {
                return ResourceManager.GetString("TheValueShouldBeGreaterThanZero", resourceCulture);
            }
        }
        
        internal static string Unlicensed {
            get {
                return ResourceManager.GetString("Unlicensed", resourceCulture);
            }
        }
        
        internal static string UnsupportedEditingShapeType {
            get {
                return ResourceManager.GetString("UnsupportedEditingShapeType", resourceCulture);
            }
        }
        
        internal static string UpdateTansactionError {
            get {
                return ResourceManager.GetString("UpdateTansactionError", resourceCulture);
            }
        }
        
        internal static string UriNotValid {
            get {
                return ResourceManager.GetString("UriNotValid", resourceCulture);
            }
        }
        
        internal static string UseGeoTiffRasterInstead {
            get {
                return ResourceManager.GetString("UseGeoTiffRasterInstead", resourceCulture);
            }
        }
        
        internal static string ValueIsCanNotEqualPolar {
            get {
                return ResourceManager.GetString("ValueIsCanNotEqualPolar", resourceCulture);
            }
        }
        
        internal static string ValueIsValidForSpecificedUnit {
            get {
                return ResourceManager.GetString("ValueIsValidForSpecificedUnit", resourceCulture);
            }
        }
        
        internal static string WkbIsInvalid {
            get {
                return ResourceManager.GetString("WkbIsInvalid", resourceCulture);
            }
        }
        
        internal static string WkbIsNotValidForDrawing {
            get {
                return ResourceManager.GetString("WkbIsNotValidForDrawing", resourceCulture);
            }
        }
        
        internal static string WkbTypeError {
            get {
                return ResourceManager.GetString("WkbTypeError", resourceCulture);
            }
        }
        
        internal static string WktFormatIsWrong {
            get {
                return ResourceManager.GetString("WktFormatIsWrong", resourceCulture);
            }
        }
        
        internal static string WmsCRSNotSet {
            get {
                return ResourceManager.GetString("WmsCRSNotSet", resourceCulture);
            }
        }
        
        internal static string WmsCRSNotSupport {
            get {
                return ResourceManager.GetString("WmsCRSNotSupport", resourceCulture);
            }
        }
        
        internal static string WmsGetMapTimeOut {
            get {
                return ResourceManager.GetString("WmsGetMapTimeOut", resourceCulture);
            }
        }
        
        internal static string WmsLayerDoesNotExists {
            get {
                return ResourceManager.GetString("WmsLayerDoesNotExists", resourceCulture);
            }
        }
        
        internal static string WmsNoLayerExists {
            get {
                return ResourceManager.GetString("WmsNoLayerExists", resourceCulture);
            }
        }
        
        internal static string WmsRequestParaNotExists {
            get {
                return ResourceManager.GetString("WmsRequestParaNotExists", resourceCulture);
            }
        }
        
        internal static string WmsServerNotSupportFormat {
            get {
                return ResourceManager.GetString("WmsServerNotSupportFormat", resourceCulture);
            }
        }
        
        internal static string WmsServerNotSupportLayer {
            get {
                return ResourceManager.GetString("WmsServerNotSupportLayer", resourceCulture);
            }
        }
        
        internal static string WmsServerNotSupportStyle {
            get {
                return ResourceManager.GetString("WmsServerNotSupportStyle", resourceCulture);
            }
        }
        
        internal static string WmsStyleDoesNotExists {
            get {
                return ResourceManager.GetString("WmsStyleDoesNotExists", resourceCulture);
            }
        }
        
        internal static string WorldExtentIsNotValid {
            get {
                return ResourceManager.GetString("WorldExtentIsNotValid", resourceCulture);
            }
        }
        
        internal static string WorldFileShould6Lines {
            get {
                return ResourceManager.GetString("WorldFileShould6Lines", resourceCulture);
            }
        }
        
        internal static string WpfCommonGeoImageSourceIsAlreadyOpen {
            get {
                return ResourceManager.GetString("WpfCommonGeoImageSourceIsAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string WpfCommonGeoImageSourceIsNotOpen {
            get {
                return ResourceManager.GetString("WpfCommonGeoImageSourceIsNotOpen", resourceCulture);
            }
        }
    }
}
