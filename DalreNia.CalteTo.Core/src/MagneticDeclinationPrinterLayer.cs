using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Draws magnetic declination on a map.
    /// </summary>
    [Serializable]
    public class MagneticDeclinationPrinterLayer : PrinterLayer
    {
        private const int TrueNorthStarSize = 15;
        private const int StarToTrueNorthDistance = 9;
        private const float BoundaryToCenterLength = 120;
        private const double TrueNorthLineLength = 90;
        private const double MagneticNorthLineLength = 75;
        private const double GridNorthLineLength = 60;
        private const double DegreeToMils = 17.77777777777778;

        [Obfuscation(Exclude = true)]
        private TextStyle textStyle;
        [Obfuscation(Exclude = true)]
        private LineStyle trueNorthLineStyle;
        [Obfuscation(Exclude = true)]
        private LineStyle magneticNorthLineStyle;
        [Obfuscation(Exclude = true)]
        private LineStyle gridNorthLineStyle;
        [Obfuscation(Exclude = true)]
        private PointStyle trueNorthPointStyle;
        [Obfuscation(Exclude = true)]
        private MapPrinterLayer mapPrinterLayer;
        [Obfuscation(Exclude = true)]
        private Projection projectionToDecimalDegrees;
        [Obfuscation(Exclude = true)]
        private double elevation;
        [Obfuscation(Exclude = true)]
        private DistanceUnit elevationUnit;
        [Obfuscation(Exclude = true)]
        private string magneticFieldFilePathName;
        [Obfuscation(Exclude = true)]
        private DateTime sampleDateTime;
        [Obfuscation(Exclude = true)]
        private PointShape canvasCenterPoint;
        [Obfuscation(Exclude = true)]
        private double boundingBoxHeight;
        [Obfuscation(Exclude = true)]
        private double boundingBoxWidth;
        [Obfuscation(Exclude = true)]
        private int gridNorthTextLocationXoffset;
        [Obfuscation(Exclude = true)]
        private int gridNorthDegreeLocationXoffset;
        [Obfuscation(Exclude = true)]
        private int magneticNorthTextLocationYoffset;
        [Obfuscation(Exclude = true)]
        private int gridNorthTextXOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private int degreeMinutesSecondsXOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float trueNorthStarSize;

        /// <summary>
        /// Initializes a new instance that draws a compass rose corresponding to the locations of true north, magnetic north, and
        /// grid north on a map.
        /// </summary>
        public MagneticDeclinationPrinterLayer()
            : this(null)
        { }

        /// <summary>
        /// Initializes a new instance that draws a compass rose corresponding to the locations of true north, magnetic north, and
        /// grid north on a map.
        /// </summary>
        /// <param name="mapPrinterLayer">The map printer layer with definition from which to draw a compass rose.</param>
        public MagneticDeclinationPrinterLayer(MapPrinterLayer mapPrinterLayer)
            : this(string.Empty, mapPrinterLayer)
        { }

        /// <summary>
        /// Initializes a new instance that draws a compass rose corresponding to the locations of true north, magnetic north, and
        /// grid north on a map.
        /// </summary>
        /// <param name="magneticFieldFilePathName">The path to the World Magnetic Model file.</param>
        /// <param name="mapPrinterLayer">The map printer layer with definition from which to draw a compass rose.</param>
        public MagneticDeclinationPrinterLayer(string magneticFieldFilePathName, MapPrinterLayer mapPrinterLayer)
        {
            // The defaults are an elevation of 1 foot and the moment of construction. The date
            // does not advance on its own, so later prints reuse it until SampleDateTime is set.
            elevation = 1;
            sampleDateTime = DateTime.Now;
            elevationUnit = DistanceUnit.Feet;
            this.mapPrinterLayer = mapPrinterLayer;
            this.magneticFieldFilePathName = magneticFieldFilePathName;
            // One white 2.5-pixel pen is shared as the outer halo of all three lines, so changing
            // it on one style changes all three.
            GeoPen whitePen = new GeoPen(GeoColor.SimpleColors.White, 2.5f);

            // Settings up for grid north text
            gridNorthTextLocationXoffset = 10;
            textStyle = new TextStyle();
            textStyle.Font = new GeoFont("Arial", 0.6f * TrueNorthStarSize, DrawingFontStyles.Bold);
            textStyle.TextSolidBrush = new GeoSolidBrush(GeoColor.FromHtml("#333333"));
            textStyle.DrawingLevel = DrawingLevel.LabelLevel;
            textStyle.PointPlacement = PointPlacement.Center;

            // Settings up for star on true north
            trueNorthPointStyle = new PointStyle();
            trueNorthPointStyle.PointType = PointType.Symbol;
            trueNorthPointStyle.SymbolType = PointSymbolType.Star;
            trueNorthPointStyle.SymbolSolidBrush = new GeoSolidBrush(GeoColor.FromHtml("#000000"));
            trueNorthPointStyle.SymbolPen = new GeoPen(GeoColor.SimpleColors.White, 2.5f);
            trueNorthPointStyle.DrawingLevel = DrawingLevel.LabelLevel;
            trueNorthPointStyle.SymbolSize = 15;
            trueNorthStarSize = 15;

            // Settings up for true north line
            trueNorthLineStyle = new LineStyle();
            trueNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#000000"), 1f);
            trueNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            trueNorthLineStyle.OuterPen = whitePen;
            trueNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            // Settings up for grid north line
            gridNorthLineStyle = new LineStyle();
            gridNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#808080"), 1f);
            gridNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            gridNorthLineStyle.OuterPen = whitePen;
            gridNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            // Settings up for magnetic north line
            magneticNorthLineStyle = new MagneticNorthLineStyle();
            magneticNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#333333"), 1f);
            magneticNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            magneticNorthLineStyle.OuterPen = whitePen;
            magneticNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            gridNorthTextXOffsetInPixel = (int)(textStyle.Font.Size + 3);
            degreeMinutesSecondsXOffsetInPixel = (int)(textStyle.Font.Size * 4);
            // -1 marks the box size as not yet recorded. SetPositionCore replaces it with the
            // first real size.
            boundingBoxHeight = -1;
            boundingBoxWidth = -1;
        }

        /// <summary>
        /// Gets or sets the scalar value indicating the date and time of day to use in computing the magnetic declination.
        /// </summary>
        public DateTime SampleDateTime
        {
            get { return sampleDateTime; }
            set
            {
                // Dates outside the range the model file supports are rejected here. The
                // constructor assigns DateTime.Now directly, without this check.
                Validators.CheckDateTimeBeyondFileSupportLife(value);
                sampleDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the scalar value indicating the elevation to use in computing the magnetic declination.
        /// </summary>
        public double Elevation
        {
            get { return elevation; }
            set { elevation = value; }
        }

        /// <summary>
        /// Gets the path to the World Magnetic Model (WMM) file.
        /// </summary>
        public string MagneticFieldFilePathName
        {
            get { return magneticFieldFilePathName; }
        }

        /// <summary>
        /// Gets or sets the MapPrinterLayer.
        /// </summary>
        /// <value>The MapPrinterLayer.</value>
        public MapPrinterLayer MapPrinterLayer
        {
            get { return mapPrinterLayer; }
            set { mapPrinterLayer = value; }
        }

        /// <summary>
        /// Gets or sets a Projection used to project data from EPSG:4326 to decimal degrees.
        /// </summary>
        public Projection ProjectionToDecimalDegrees
        {
            get { return projectionToDecimalDegrees; }
            // Only Proj4Projection or ManagedProj4Projection values whose parameters pass the
            // EPSG:4326 check are stored. Any other value, including null, leaves the current
            // projection unchanged.
            set
            {
                Proj4Projection proj4Projection = value as Proj4Projection;
                ManagedProj4Projection managedProj4Projection = value as ManagedProj4Projection;
                if (proj4Projection != null)
                {
                    Validators.CheckExternalProjectionParametersStringIsEPSG4236(proj4Projection.ExternalProjectionParametersString, "ProjectionToSphericalMercator");
                    projectionToDecimalDegrees = value;
                }
                else if (managedProj4Projection != null)
                {
                    Validators.CheckExternalProjectionParametersStringIsEPSG4236(managedProj4Projection.ExternalProjectionParametersString, "ProjectionToSphericalMercator");
                    projectionToDecimalDegrees = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a LineStyle that represents grid north.
        /// </summary>
        public LineStyle GridNorthLineStyle
        {
            get { return gridNorthLineStyle; }
            set { gridNorthLineStyle = value; }
        }

        /// <summary>
        /// Gets or sets a LineStyle that represents true north.
        /// </summary>
        public LineStyle TrueNorthLineStyle
        {
            get { return trueNorthLineStyle; }
            set { trueNorthLineStyle = value; }
        }

        /// <summary>
        /// Gets or sets a LineStyle that represents magnetic north.
        /// </summary>
        public LineStyle MagneticNorthLineStyle
        {
            get { return magneticNorthLineStyle; }
            set { magneticNorthLineStyle = value; }
        }

        /// <summary>
        /// Gets or sets a TextStyle that is used to label the north directions.
        /// </summary>
        public TextStyle TextStyle
        {
            get { return textStyle; }
            set
            {
                // The two label offsets are derived from the font size at this moment, as the font
                // size plus 3 and four times the font size, truncated to whole pixels. A later
                // change to the font itself does not update them.
                textStyle = value;
                gridNorthTextXOffsetInPixel = (int)(textStyle.Font.Size + 3);
                degreeMinutesSecondsXOffsetInPixel = (int)(textStyle.Font.Size * 4);
            }
        }

        /// <summary>
        /// Gets or sets a PointSyle to indicate the location of true north in relation to the location of the streaming marker.
        /// </summary>
        public PointStyle TrueNorthPointStyle
        {
            get { return trueNorthPointStyle; }
            // The star's size at this moment becomes the unscaled base that DrawTrueNorth
            // multiplies by the zoom.
            set { trueNorthPointStyle = value; trueNorthStarSize = trueNorthPointStyle.SymbolSize; }
        }

        /// <summary>
        /// Gets or sets the unit of measure for the elevation.
        /// </summary>
        public DistanceUnit ElevationUnit
        {
            get { return elevationUnit; }
            set { elevationUnit = value; }
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified location for a specific elevation, elevation type, and
        /// date.
        /// </summary>
        /// <param name="pointFeature">A Feature containing a PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <returns>MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(pointFeature, elevation, elevationUnit, sampleDateTime);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified location for a specific elevation, elevation type, and
        /// date, using the specified World Magnetic Model file.
        /// </summary>
        /// <param name="pointFeature">A Feature containing a PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldFilePathName">The path of a WMM file containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(pointFeature, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified location, for a specific elevation, date, and using the specified
        /// Stream containing the World Magnetic Model file.
        /// </summary>
        /// <param name="pointFeature">A Feature containing a PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldStream">A Stream containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(pointFeature, elevation, elevationUnit, sampleDateTime, magneticFieldStream);
        }

        /// <summary>
        /// Returns a Magnetic Declination expressed in decimal degrees at the specified location for a specific elevation, elevation type, and
        /// date.
        /// </summary>
        /// <param name="point">A PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(point, elevation, elevationUnit, sampleDateTime);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified location for a specific elevation, elevation type, and
        /// date, using the specified World Magnetic Model file.
        /// </summary>
        /// <param name="point">A PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldFilePathName">The path of a WMM file containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(point, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified location, for a specific elevation, date, and using the specified
        /// Stream containing the World Magnetic Model file.
        /// </summary>
        /// <param name="point">A PointShape that specifies the location.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldStream">A Stream containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(point, elevation, elevationUnit, sampleDateTime, magneticFieldStream);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified x,y location for a specific elevation, elevation type, and
        /// date.
        /// </summary>
        /// <param name="x">The x where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="y">The y where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(x, y, elevation, elevationUnit, sampleDateTime);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified x,y location for a specific elevation, elevation type, and
        /// date, using the specified World Magnetic Model file.
        /// </summary>
        /// <param name="x">The x where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="y">The y where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldFilePathName">The path of a WMM file containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(x, y, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
        }

        /// <summary>
        /// Returns a MagneticDeclination expressed in decimal degrees at the specified x,y location, for a specific elevation, date, and using the specified
        /// Stream containing the World Magnetic Model file.
        /// </summary>
        /// <param name="x">The x where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="y">The y where declination needs to be derived for, in decimal degrees units.</param>
        /// <param name="elevation">The elevation above sea level in kilometers.</param>
        /// <param name="elevationUnit">A DistanceUnit that specifies the unit of measure for the elevation.</param>
        /// <param name="sampleDateTime">A SampleDateTime that specifies the date.</param>
        /// <param name="magneticFieldStream">A Stream containing spherical harmonic coefficients for making terrestrial magnetic
        /// computations.</param>
        /// <returns>A MagneticDeclination.</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            return MagneticDeclinationAdornmentLayer.GetMagneticDeclination(x, y, elevation, elevationUnit, sampleDateTime, magneticFieldStream);
        }

        /// <summary>
        /// Sets the boundaries for drawing a map after it has been calculated.
        /// </summary>
        /// <param name="width">The width for the map drawing.</param>
        /// <param name="height">The height for the map drawing.</param>
        /// <param name="centerPointX">The X value for the center point of the map drawing.</param>
        /// <param name="centerPointY">The Y value for the center point of the map drawing.</param>
        /// <param name="unit">PrintingUnit instance that describes the unit of measurement.</param>
        /// <returns>A RectangleShape containing the boundaries.</returns>
        protected override RectangleShape SetPositionCore(double width, double height, double centerPointX, double centerPointY, PrintingUnit unit)
        {
            RectangleShape r = base.SetPositionCore(width, height, centerPointX, centerPointY, unit);
            if (boundingBoxHeight < 0) { boundingBoxHeight = r.Height; }
            if (boundingBoxWidth < 0) { boundingBoxWidth = r.Width; }

            return r;
        }

        /// <summary>
        /// Draws the MagneticDeclinationPrinterLayer instance on a map.
        /// </summary>
        /// <param name="canvas">A GeoCanvas on which to draw the map.</param>
        /// <param name="labelsInAllLayers">The labels drawn by other layers that are candidates to be
        /// drawn by the MagneticDeclinationPrinterLayer instance.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(gridNorthLineStyle, "GridNorthLineStyle");
            Validators.CheckParameterIsNotNull(magneticNorthLineStyle, "MagneticNorthLineStyle");
            Validators.CheckParameterIsNotNull(trueNorthLineStyle, "TrueNorthLineStyle");
            base.DrawCore(canvas, labelsInAllLayers);
            double pointsPerUnit = PrinterHelper.GetPointsPerGeographyUnit(canvas.MapUnit);
            double zoomRatio = pointsPerUnit / canvas.CurrentScale;
            // GetBoundingBox is read again here rather than reusing r, so these ratios reflect the
            // current position after base.DrawCore has run.
            double yZoomRatio = GetBoundingBox().Height / boundingBoxHeight;
            double xZoomRatio = GetBoundingBox().Width / boundingBoxWidth;
            if (xZoomRatio > yZoomRatio) { zoomRatio = yZoomRatio * zoomRatio; }
            else { zoomRatio = xZoomRatio * zoomRatio; }
            DrawDeclination(canvas, GetBoundingBox(), zoomRatio);
        }

        /// <summary>
        /// Computes the declination once per draw and lays out the three lines and their labels
        /// around the center of the box, scaled by zoomRatio.
        /// </summary>
        private void DrawDeclination(GeoCanvas canvas, RectangleShape boundingBox, double zoomRatio)
        {
            if (!IsVisible) { return; }

            // The declination is computed for the center of the map's extent, not for the center
            // of this layer's box. Without a projection, the map extent is assumed to be already
            // in decimal degrees.
            canvasCenterPoint = mapPrinterLayer.MapExtent.GetCenterPoint();
            if (projectionToDecimalDegrees != null && canvasCenterPoint != null)
            {
                canvasCenterPoint = projectionToDecimalDegrees.ConvertToExternalProjection(canvasCenterPoint) as PointShape;
            }

            // Centers that fall outside the longitude and latitude range draw nothing at all,
            // neither lines nor labels.
            RectangleShape poleExcluder = new RectangleShape(-180, 90, 180, -90);
            if (!poleExcluder.Contains(canvasCenterPoint))
            {
                return;
            }

            MagneticDeclination magneticDeclination;
            // A non-empty path must point to an existing file. Otherwise the model built into
            // MagneticDeclinationAdornmentLayer is used.
            if (!string.IsNullOrEmpty(magneticFieldFilePathName))
            {
                Validators.CheckFileIsExist(magneticFieldFilePathName);
                magneticDeclination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(canvasCenterPoint, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
            }
            else
            {
                magneticDeclination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(canvasCenterPoint, elevation, elevationUnit, sampleDateTime);
            }

            // Read offset value
            ScreenPointF startPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, boundingBox.GetCenterPoint(), canvas.Width, canvas.Height);
            ScreenPointF gridNorthLineStartPoint = new ScreenPointF(startPoint.X, startPoint.Y);

            // The font is rebuilt on every draw at 9 points times the zoom, so any font size set
            // through TextStyle is overwritten here. The pixel offsets below still come from the
            // font size at the time TextStyle was last set. With the constructor's font of 0.6 *
            // 15 = 9 points, those offsets are 12 and 36.
            textStyle.Font = new GeoFont("Arial", (float)(9 * zoomRatio), DrawingFontStyles.Bold);
            // Labels go to the right of the vertical when the declination is zero or west, and to
            // the left when it is east, which places them on the side away from the magnetic line.
            // For example, a 36-pixel offset at zoom 1.5 becomes +54 or -54.
            gridNorthTextLocationXoffset = magneticDeclination.MagneticNorthInDegree <= 0 ? (int)(gridNorthTextXOffsetInPixel * zoomRatio) : -(int)(gridNorthTextXOffsetInPixel * zoomRatio);
            gridNorthDegreeLocationXoffset = magneticDeclination.MagneticNorthInDegree <= 0 ? (int)(degreeMinutesSecondsXOffsetInPixel * zoomRatio) : -(int)(degreeMinutesSecondsXOffsetInPixel * zoomRatio);
            // A negative value puts the magnetic labels near the top of the line (at 3/4 of its
            // length). A declination of 90° or more in magnitude points the line downward, so the
            // labels then move below it.
            magneticNorthTextLocationYoffset = Math.Abs(magneticDeclination.MagneticNorthInDegree) < 90 ? -(int)textStyle.Font.Size : (int)textStyle.Font.Size;

            // All three lines start from the same screen point, the center of this layer's box.
            // True north is drawn first, so the later lines paint over it where they overlap.
            DrawTrueNorth(gridNorthLineStartPoint, TrueNorthLineLength * zoomRatio, canvas);
            DrawMagneticNorth(gridNorthLineStartPoint, MagneticNorthLineLength * zoomRatio, magneticDeclination.MagneticNorthInDegree, canvas);
            DrawGridNorth(gridNorthLineStartPoint, GridNorthLineLength * zoomRatio, magneticDeclination.GridNorthInDegree, canvas);
        }

        private void DrawTrueNorth(ScreenPointF startPoint, double length, GeoCanvas canvas)
        {
            // Recovers the zoom from the length, so the star size and the star's gap scale with
            // the line. For example, a length of 135 gives a zoom of 1.5.
            double zoomRatio = length / TrueNorthLineLength;
            // Draw TrueNorth with 90 as default length
            ScreenPointF endPoint = new ScreenPointF(startPoint.X, (float)(startPoint.Y - length));

            Vertex vStart = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, startPoint, canvas.Width, canvas.Height));
            Vertex vEnd = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, endPoint, canvas.Width, canvas.Height));
            this.trueNorthLineStyle.Draw(new[]
            {
                new LineShape(new[] { vStart, vEnd })
            }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // Draw TrueNorth symbol
            this.trueNorthPointStyle.SymbolSize = (float)(trueNorthStarSize * zoomRatio);
            // The star's rectangle is anchored 9 * zoom pixels above the line's end, so the star
            // sits just beyond the tip.
            trueNorthPointStyle.DrawSample(canvas, new DrawingRectangleF(endPoint.X, (float)(endPoint.Y - (StarToTrueNorthDistance * zoomRatio)), (float)trueNorthPointStyle.SymbolSize, (float)trueNorthPointStyle.SymbolSize));
        }

        /// <summary>
        /// Draws the grid north line, its "GN" tag, and the degrees and mils labels with a blanking
        /// gap between them.
        /// </summary>
        private void DrawGridNorth(ScreenPointF gridNorthLineStartPoint, double length, double offsetInDegree, GeoCanvas canvas)
        {
            // A west (negative) declination makes GetPointOnline mirror the end point to the left.
            bool isWest = offsetInDegree < 0 ? true : false;
            DegreesMinutesSeconds gridNorthDegreesMinutesSeconds = DecimalDegreesHelper.GetDegreesMinutesSecondsFromDecimalDegree(offsetInDegree);
            // Mils are truncated toward zero, so 10° gives 177 and -10° gives -177.
            string gridNorthMillsText = (GetMilsFromDegree(offsetInDegree)).ToString(CultureInfo.InvariantCulture) + " " + "MILS";
            ScreenPointF gridNorthEndPoint;

            double offsetDegree = GetOffsetDegree(offsetInDegree);
            // A zero declination has no usable slope from GetLineGradient, so the end point is
            // placed straight up.
            if (offsetDegree != 0)
            {
                double gridNorthLineGradient = GetLineGradient(offsetDegree);
                double gridNorthLineIntercept = gridNorthLineStartPoint.Y - gridNorthLineGradient * gridNorthLineStartPoint.X;
                PointF gridNorthEndPointF = GetPointOnline(gridNorthLineGradient, gridNorthLineIntercept, gridNorthLineStartPoint.X, gridNorthLineStartPoint.Y, length, isWest);
                gridNorthEndPoint = new ScreenPointF(gridNorthEndPointF.X, gridNorthEndPointF.Y);
            }
            else
            {
                gridNorthEndPoint = new ScreenPointF(gridNorthLineStartPoint.X, (float)(gridNorthLineStartPoint.Y - length));
            }

            Vertex[] gridNorthLineVertices = new Vertex[2];
            gridNorthLineVertices[0] = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, gridNorthLineStartPoint, canvas.Width, canvas.Height));
            gridNorthLineVertices[1] = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, gridNorthEndPoint, canvas.Width, canvas.Height));

            float gridNorthDegreeLabelX = gridNorthLineStartPoint.X + gridNorthDegreeLocationXoffset;
            // The degrees label sits two thirds of the way from the start point toward the end of
            // the line, in screen Y.
            float gridNorthDegreeLabelY = (gridNorthEndPoint.Y - gridNorthLineStartPoint.Y) / 3f * 2f + gridNorthLineStartPoint.Y;

            // Grid line half gap
            ScreenPointF gridNorthGapPointStart = new ScreenPointF(gridNorthLineStartPoint.X + gridNorthDegreeLocationXoffset / 7, gridNorthDegreeLabelY + textStyle.Font.Size);
            ScreenPointF gridNorthGapPointEnd = new ScreenPointF(gridNorthGapPointStart.X + gridNorthDegreeLocationXoffset * 1.8f, gridNorthGapPointStart.Y);
            ScreenPointF gridNorthTextPoint = new ScreenPointF(gridNorthLineStartPoint.X + gridNorthTextLocationXoffset, gridNorthEndPoint.Y - textStyle.Font.Size / 2);

            this.gridNorthLineStyle.Draw(new[]
            {
                new LineShape(gridNorthLineVertices)
            }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // TextColumnName has to match the key added to each feature below, or the labels draw
            // without text.
            textStyle.TextColumnName = "GridNorth";
            var pt = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, gridNorthTextPoint, canvas.Width, canvas.Height));
            pt.ColumnValues.Add("GridNorth", "GN");
            this.textStyle.Draw(new[] { pt }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            var pt1 = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(gridNorthDegreeLabelX, gridNorthDegreeLabelY), canvas.Width, canvas.Height));
            pt1.ColumnValues.Add("GridNorth", gridNorthDegreesMinutesSeconds.ToString());
            this.textStyle.Draw(new[] { pt1 }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // The gap is drawn with the outer, inner and center pens in that order, matching how a
            // LineStyle layers its pens, so the gap looks like part of the grid line.
            canvas.DrawLine(new[] { gridNorthGapPointStart, gridNorthGapPointEnd }, this.gridNorthLineStyle.OuterPen, this.gridNorthLineStyle.OuterPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { gridNorthGapPointStart, gridNorthGapPointEnd }, this.gridNorthLineStyle.InnerPen, this.gridNorthLineStyle.InnerPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { gridNorthGapPointStart, gridNorthGapPointEnd }, this.gridNorthLineStyle.CenterPen, this.gridNorthLineStyle.CenterPenDrawingLevel, 0, 0);

            // The mils label goes two font heights below the degrees label, on the far side of the
            // gap line.
            var pt3 = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(gridNorthDegreeLabelX, (gridNorthDegreeLabelY + 2 * textStyle.Font.Size)), canvas.Width, canvas.Height));
            pt3.ColumnValues.Add("GridNorth", gridNorthMillsText);
            this.textStyle.Draw(new[] { pt3 }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
        }

        /// <summary>
        /// Draws the magnetic north line and its labels. The placement depends on the offsets
        /// computed in DrawDeclination, so that method has to run first.
        /// </summary>
        private void DrawMagneticNorth(ScreenPointF magneticNorthLineStartPoint, double length, double offsetInDegree, GeoCanvas canvas)
        {
            bool isWest = offsetInDegree < 0 ? true : false;
            double offsetDegree = GetOffsetDegree(offsetInDegree);
            double magneticNorthLineGradient = GetLineGradient(offsetDegree);
            double magneticNorthLineIntercept = magneticNorthLineStartPoint.Y - magneticNorthLineGradient * magneticNorthLineStartPoint.X;
            // Calculate magnetic North degree and minutes.
            DegreesMinutesSeconds magneticNorthDegreesMinutesSeconds = DecimalDegreesHelper.GetDegreesMinutesSecondsFromDecimalDegree(offsetInDegree);
            string magneticNorthMilsText = (GetMilsFromDegree(offsetInDegree)).ToString(CultureInfo.InvariantCulture) + " " + "MILS";

            // Get the northern endpoint of the magnetic north arrow
            PointF magneticNorthEndPoint = GetPointOnline(magneticNorthLineGradient, magneticNorthLineIntercept, magneticNorthLineStartPoint.X, magneticNorthLineStartPoint.Y, length, isWest);

            Vertex[] magneticNorthLineVertices = new Vertex[2];
            magneticNorthLineVertices[0] = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, magneticNorthLineStartPoint, canvas.Width, canvas.Height));
            magneticNorthLineVertices[1] = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(magneticNorthEndPoint.X, magneticNorthEndPoint.Y), canvas.Width, canvas.Height));

            ScreenPointF magneticNorthTextPoint;

            float magneticNorthDegreeLabelY;
            float magneticNorthDegreeLabelX;

            if (magneticNorthTextLocationYoffset < 0)
            {
                // Normal case: the labels sit three quarters of the way toward the tip, and "MN"
                // is placed just above the tip, half a font height plus 2 pixels away.
                magneticNorthDegreeLabelY = (magneticNorthEndPoint.Y - magneticNorthLineStartPoint.Y) / 4 * 3 + magneticNorthLineStartPoint.Y;
                magneticNorthDegreeLabelX = (magneticNorthEndPoint.X - magneticNorthLineStartPoint.X) / 4 * 3 + magneticNorthLineStartPoint.X;

                magneticNorthTextPoint = new ScreenPointF(magneticNorthEndPoint.X, magneticNorthEndPoint.Y - textStyle.Font.Size / 2 - 2);
            }
            else
            {
                // Downward-pointing case: the labels move to a quarter of the way along and are
                // raised by two font heights plus 4 pixels, and "MN" moves below the tip.
                magneticNorthDegreeLabelY = (magneticNorthEndPoint.Y - magneticNorthLineStartPoint.Y) / 4 + magneticNorthLineStartPoint.Y - (textStyle.Font.Size * 2 + 4);
                magneticNorthDegreeLabelX = (magneticNorthEndPoint.X - magneticNorthLineStartPoint.X) / 4 + magneticNorthLineStartPoint.X;
                magneticNorthTextPoint = new ScreenPointF(magneticNorthEndPoint.X, magneticNorthEndPoint.Y + textStyle.Font.Size / 2 + 2);
            }

            // Grid line half gap
            ScreenPointF magneticNorthGapPointStart = new ScreenPointF(magneticNorthDegreeLabelX - gridNorthDegreeLocationXoffset / 7, magneticNorthDegreeLabelY + textStyle.Font.Size);
            ScreenPointF magneticNorthGapPointEnd = new ScreenPointF(magneticNorthGapPointStart.X - gridNorthDegreeLocationXoffset * 1.8f, magneticNorthGapPointStart.Y);

            // Drawing line.
            this.magneticNorthLineStyle.Draw(new[]
                {
                    new LineShape(magneticNorthLineVertices)
                }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // The column name switches to MagneticNorth so that it matches the keys of the
            // features built in this method.
            textStyle.TextColumnName = "MagneticNorth";
            Feature ptm1 = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, magneticNorthTextPoint, canvas.Width, canvas.Height));
            ptm1.ColumnValues.Add("MagneticNorth", "MN");
            this.textStyle.Draw(new[] { ptm1 }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            Feature ptm2 = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(magneticNorthDegreeLabelX - gridNorthDegreeLocationXoffset, magneticNorthDegreeLabelY), canvas.Width, canvas.Height));
            ptm2.ColumnValues.Add("MagneticNorth", magneticNorthDegreesMinutesSeconds.ToString());
            this.textStyle.Draw(new[] { ptm2 }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            canvas.DrawLine(new[] { magneticNorthGapPointStart, magneticNorthGapPointEnd }, this.magneticNorthLineStyle.OuterPen, this.magneticNorthLineStyle.OuterPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { magneticNorthGapPointStart, magneticNorthGapPointEnd }, this.magneticNorthLineStyle.InnerPen, this.magneticNorthLineStyle.InnerPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { magneticNorthGapPointStart, magneticNorthGapPointEnd }, this.magneticNorthLineStyle.CenterPen, this.magneticNorthLineStyle.CenterPenDrawingLevel, 0, 0);

            Feature ptm3 = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(magneticNorthDegreeLabelX - gridNorthDegreeLocationXoffset, (magneticNorthDegreeLabelY + textStyle.Font.Size * 2)), canvas.Width, canvas.Height));
            ptm3.ColumnValues.Add("MagneticNorth", magneticNorthMilsText);
            this.textStyle.Draw(new[] { ptm3 }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
        }

        /// <summary>
        /// One mil here is 1/6400 of a circle, so 17.777… mils make one degree. The result is
        /// truncated toward zero.
        /// </summary>
        private int GetMilsFromDegree(double degree)
        {
            // 1600 Mils = 90 Degree
            return (int)(DegreeToMils * degree);
        }

        /// <summary>
        /// Turns a declination in degrees into the angle in radians that GetLineGradient expects.
        /// Negative (west) values are wrapped into 0..360 first, so -10 becomes 350 and then about
        /// 6.109 rad, while 10 becomes about 0.1745 rad.
        /// </summary>
        private double GetOffsetDegree(double offTrueNorth)
        {
            // The east declination decreases, while the west declination increases.
            if (offTrueNorth < 0)
            {
                offTrueNorth = 360 + offTrueNorth;
            }

            double offsetDegree = offTrueNorth / 180.0 * Math.PI;

            // Zero is returned as an exact 0 so that DrawGridNorth can test it and draw a vertical
            // line instead of solving for one.
            if (offTrueNorth == 0)
            {
                offsetDegree = 0;
            }

            return offsetDegree;
        }

        /// <summary>
        /// Finds the point at distance length from (centerPointX, centerPointY) along the line y =
        /// k*x + b. It always takes the + root, which is the solution with the larger x. For a west
        /// declination that point is reflected across the vertical through the center, so the end
        /// falls on the left. If the discriminant is negative, Math.Sqrt returns NaN and the end
        /// point becomes NaN.
        /// </summary>
        private PointF GetPointOnline(double lineGradient, double lineIntercept, double centerPointX, double centerPointY, double length, bool iswest)
        {
            // Offset Calculation:
            // y = k * x + b;
            // (x - a) ^ 2 + (y - c) ^ 2 = l;

            // Circle and line equation:
            // (1 + k ^ 2) x ^ 2 + (2 * k * (b - c) -2a) * x + (a ^2 + (b - c) ^2 - l^2)= 0
            // Solving:
            // x1 = (2a - 2 * k (b-c) + sqrt(robot)) / (2* (1 + k^2))
            // y1 = x1 * k + b;

            PointF pointOnLine;
            double x1, y1;
            // This is the constant term of the quadratic: a² + (b - c)² - l².
            double robotEmpty = centerPointX * centerPointX + (lineIntercept - centerPointY) * (lineIntercept - centerPointY) - length * length;
            double multiple = 1 + lineGradient * lineGradient;
            // This is the negated linear coefficient, 2a - 2k(b - c). It is added to the root,
            // which is why the x1 formula has no minus sign in front of it.
            double together = 2 * centerPointX - 2 * lineGradient * (lineIntercept - centerPointY);
            double robotQuotient = Math.Sqrt((together * together) - (4 * multiple * robotEmpty));

            x1 = (together + robotQuotient) / (2 * multiple);
            y1 = lineGradient * x1 + lineIntercept;

            pointOnLine = new PointF((float)(x1), (float)(y1));
            // Mirroring only the X is enough because the slopes for east and west declinations of
            // the same size are equal, as shown in GetLineGradient.
            if (iswest)
            {
                pointOnLine.X = (float)(centerPointX - (pointOnLine.X - centerPointX));
            }
            return pointOnLine;
        }

        /// <summary>
        /// Returns the slope of the north line in screen space, where y grows downward. For an
        /// angle in (0, π/2) this is -cot(angle), so 10° gives about -5.67, a steep line rising to
        /// the right. For an angle in (3π/2, 2π) it is -tan(angle - 3π/2), so 350° also gives about
        /// -5.67; the west side is then chosen by mirroring in GetPointOnline, not by the slope.
        /// </summary>
        private double GetLineGradient(double degree)
        {
            double tan;
            if (degree > Math.PI * 0.5 && degree < Math.PI)
            {
                tan = Math.Tan(degree - Math.PI / 2);
            }
            else if (degree > Math.PI * 1.5 && degree < Math.PI * 2)
            {
                tan = -Math.Tan(degree - Math.PI * 1.5);
            }
            else if (degree > 0 && degree < Math.PI / 2)
            {
                tan = -Math.Tan(Math.PI / 2 - degree);
            }
            else
            {
                tan = Math.Tan(Math.PI * 3 / 2 - degree);
            }

            double derivative = tan;
            return derivative;
        }
    }

    internal class JHUFF_TBL
    {
        private bool m_sent_table;
        private readonly byte[] m_bits = new byte[17];
        private readonly byte[] m_huffval = new byte[256];

        internal JHUFF_TBL()
        {
        }
        internal byte[] Bits
        {
            get
            {
                return m_bits;
            }
        }

        internal byte[] Huffval
        {
            get
            {
                return m_huffval;
            }
        }

        public bool Sent_table
        {
            get
            {
                return m_sent_table;
            }
            set
            {
                m_sent_table = value;
            }
        }
    }
}
