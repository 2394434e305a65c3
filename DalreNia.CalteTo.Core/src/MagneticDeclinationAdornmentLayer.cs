using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides properties and methods to draw the Geomagnetic Declination Adornment Layer.
    /// </summary>
    [Serializable]
    public class MagneticDeclinationAdornmentLayer : AdornmentLayer
    {
        /// <summary>
        /// Pixel size of the star symbol drawn above the true-north tip.
        /// </summary>
        private const int TrueNorthStarSize = 15;
        /// <summary>
        /// Pixel gap between the true-north tip and the rectangle the star is drawn in.
        /// </summary>
        private const int StarToTrueNorthLineDistance = 9;
        /// <summary>
        /// Inset in pixels from the chosen canvas edge or corner to the diagram origin;
        /// GetDrawingLocation applies it along each axis that lies on an edge.
        /// </summary>
        private const float BoundaryToCenterLength = 120;
        /// <summary>
        /// Pixel lengths of the three lines, longest for true north and shortest for grid north, so
        /// the tips stay apart. TrueNorthLineLength is also reused as the number 90 in DrawCore's
        /// latitude bound and in its declination threshold.
        /// </summary>
        private const double TrueNorthLineLength = 90;
        private const double MagneticNorthLineLength = 75;
        private const double GirdNorthLineLength = 60;
        /// <summary>
        /// Mils per degree, equal to 6400 / 360; GetMilsFromDegree multiplies by it.
        /// </summary>
        private const double DegreeToMils = 17.77777777777778;
        [Obfuscation(Exclude = true)] private TextStyle textStyle;
        [Obfuscation(Exclude = true)] private LineStyle trueNorthLineStyle;
        [Obfuscation(Exclude = true)] private LineStyle magneticNorthLineStyle;
        [Obfuscation(Exclude = true)] private LineStyle gridNorthLineStyle;
        [Obfuscation(Exclude = true)] private PointStyle trueNorthPointStyle;
        [Obfuscation(Exclude = true)] private DistanceUnit elevationUnit;
        [Obfuscation(Exclude = true)] private double elevation;
        [Obfuscation(Exclude = true)] private DateTime sampleDateTime;
        [Obfuscation(Exclude = true)] private string magneticFieldFilePathName;
        [Obfuscation(Exclude = true)] private Projection projectionToDecimalDegrees;
        /// <summary>
        /// Centre of the current extent in decimal degrees, rewritten on each visible DrawCore
        /// call.
        /// </summary>
        [Obfuscation(Exclude = true)] private PointShape canvasCenterPoint;
        /// <summary>
        /// Signed pixel offsets chosen in DrawCore from the sign or size of the magnetic
        /// declination and read by DrawGridNorth and DrawMagneticNorth; values from an earlier draw
        /// stay until the next visible draw.
        /// </summary>
        [Obfuscation(Exclude = true)] private int gridNorthTextLocationXoffset;
        [Obfuscation(Exclude = true)] private int gridNorthDegreeLocationXoffset;
        [Obfuscation(Exclude = true)] private int magneticNorthTextLocationYoffset;
        /// <summary>
        /// Unsigned offset sizes derived from the text font size; with the default 9-point font
        /// they are 12 and 36 pixels. They are recomputed only in the constructor and when a whole
        /// TextStyle is assigned.
        /// </summary>
        [Obfuscation(Exclude = true)] private int gridNorthTextXOffsetInPixel;
        [Obfuscation(Exclude = true)] private int degreeMinutesSecondsXOffsetInPixel;

        /// <summary>
        /// Create a new instance of the Geomagnetic Declination Adornment Layer.
        /// </summary>
        public MagneticDeclinationAdornmentLayer()
            : this(AdornmentLocation.UpperRight)
        {
        }

        /// <summary>
        /// Create a new instance of the Geomagnetic Declination Adornment Layer with the startPoint position.
        /// </summary>
        /// <param name="startPoint">Adornment layer draw position offset of the canvas origin point.</param>
        public MagneticDeclinationAdornmentLayer(ScreenPointF startPoint)
            : this(AdornmentLocation.UseOffsets)
        {
            // With UseOffsets, GetDrawingLocation matches no location case and starts from a
            // default point, so these offsets alone place the diagram origin.
            this.XOffsetInPixel = startPoint.X;
            this.YOffsetInPixel = startPoint.Y;
        }

        /// <summary>
        /// Create a new instance of the Geomagnetic Declination Adornment Layer with the predefined position.
        /// </summary>
        /// <param name="adornmentLocation">Adornment layer predefined position.</param>
        public MagneticDeclinationAdornmentLayer(AdornmentLocation adornmentLocation)
            : this(string.Empty, adornmentLocation)
        {
        }

        /// <summary>
        /// Create a new instance of the Geomagnetic Declination Adornment Layer with the magnetic field filePathName and predefined position.
        /// </summary>
        /// <param name="magneticFieldFilePathName">The magnetic field filePath name.</param>
        /// <param name="adornmentLocation">Adornment layer predefined position.</param>
        public MagneticDeclinationAdornmentLayer(string magneticFieldFilePathName, AdornmentLocation adornmentLocation)
        {
            // Defaults are one foot of elevation and the current local time; an empty path makes
            // DrawCore use the IGRF11 resource.
            elevation = 1;
            sampleDateTime = DateTime.Now;
            elevationUnit = DistanceUnit.Feet;
            this.magneticFieldFilePathName = magneticFieldFilePathName;
            // One pen instance becomes the outer pen of all three line styles, so changing its
            // properties changes the halo of every line.
            GeoPen trueNorthLineOuterPen = new GeoPen(GeoColor.SimpleColors.White, 2.5f);
            // Overwritten in DrawCore before any drawing reads it.
            gridNorthTextLocationXoffset = 10;
            this.Location = adornmentLocation;

            // Text style for every label; the Draw methods below reassign its TextColumnName on
            // each draw.
            textStyle = new TextStyle();
            textStyle.Font = new GeoFont("Arial", 9, DrawingFontStyles.Bold);
            textStyle.TextSolidBrush = new GeoSolidBrush(GeoColor.FromHtml("#333333"));
            textStyle.DrawingLevel = DrawingLevel.LabelLevel;
            textStyle.PointPlacement = PointPlacement.Center;

            // Star symbol with a white halo, placed above the true-north tip by DrawTrueNorth.
            trueNorthPointStyle = new PointStyle();
            trueNorthPointStyle.PointType = PointType.Symbol;
            trueNorthPointStyle.SymbolType = PointSymbolType.Star;
            trueNorthPointStyle.SymbolSolidBrush = new GeoSolidBrush(GeoColor.FromHtml("#000000"));
            trueNorthPointStyle.SymbolPen = new GeoPen(GeoColor.SimpleColors.White, 2.5f);
            trueNorthPointStyle.DrawingLevel = DrawingLevel.LabelLevel;
            trueNorthPointStyle.SymbolSize = TrueNorthStarSize;

            trueNorthLineStyle = new LineStyle();
            trueNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#000000"), 1);
            trueNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            trueNorthLineStyle.OuterPen = trueNorthLineOuterPen;
            trueNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            gridNorthLineStyle = new LineStyle();
            gridNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#808080"), 1);
            gridNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            gridNorthLineStyle.OuterPen = trueNorthLineOuterPen;
            gridNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            // The magnetic line uses the MagneticNorthLineStyle subtype, the other two a plain
            // LineStyle.
            magneticNorthLineStyle = new MagneticNorthLineStyle();
            magneticNorthLineStyle.InnerPen = new GeoPen(GeoColor.FromHtml("#333333"), 1);
            magneticNorthLineStyle.InnerPenDrawingLevel = DrawingLevel.LabelLevel;
            magneticNorthLineStyle.OuterPen = trueNorthLineOuterPen;
            magneticNorthLineStyle.OuterPenDrawingLevel = DrawingLevel.LabelLevel;

            // Derived from the font size: 9 + 3 gives 12 pixels for the GN label shift and 9 × 4
            // gives 36 pixels for the degree label shift.
            gridNorthTextXOffsetInPixel = (int)(textStyle.Font.Size + 3);
            degreeMinutesSecondsXOffsetInPixel = (int)(textStyle.Font.Size * 4);
        }

        /// <summary>
        /// Gets or set projection which is used to convert the map projection to decimal degree.
        /// </summary>
        public Projection ProjectionToDecimalDegrees
        {
            get { return this.projectionToDecimalDegrees; }

            set
            {
                // Only Proj4Projection or ManagedProj4Projection values are stored, each after its
                // parameter string passes the EPSG4236 check; any other type, and null, leaves the
                // current projection unchanged.
                Proj4Projection proj4Projection = value as Proj4Projection;
                ManagedProj4Projection managedProj4Projection = value as ManagedProj4Projection;
                if (proj4Projection != null)
                {
                    Validators.CheckExternalProjectionParametersStringIsEPSG4236(proj4Projection.ExternalProjectionParametersString, "ProjectionToSphericalMercator");
                    this.projectionToDecimalDegrees = value;
                }
                else if (managedProj4Projection != null)
                {
                    Validators.CheckExternalProjectionParametersStringIsEPSG4236(managedProj4Projection.ExternalProjectionParametersString, "ProjectionToSphericalMercator");
                    this.projectionToDecimalDegrees = value;
                }
            }
        }

        /// <summary>
        /// Provides properties for the grid north line.
        /// </summary>
        public LineStyle GridNorthLineStyle
        {
            get
            {
                return gridNorthLineStyle;
            }
            set
            {
                gridNorthLineStyle = value;
            }
        }

        /// <summary>
        /// Provides properties for the true north line.
        /// </summary>
        public LineStyle TrueNorthLineStyle
        {
            get
            {
                return trueNorthLineStyle;
            }
            set
            {
                trueNorthLineStyle = value;
            }
        }

        /// <summary>
        /// Provides properties for the magnetic north line.
        /// </summary>
        public LineStyle MagneticNorthLineStyle
        {
            get
            {
                return magneticNorthLineStyle;
            }
            set
            {
                magneticNorthLineStyle = value;
            }
        }

        /// <summary>
        /// Provides properties for the Geomagnetic Declination Adornment Layer strings.
        /// </summary>
        public TextStyle TextStyle
        {
            get
            {
                return textStyle;
            }
            set
            {
                // Replacing the style recomputes both label offsets from the new font; changing
                // the font on the style already held does not.
                textStyle = value;
                gridNorthTextXOffsetInPixel = (int)(textStyle.Font.Size + 3);
                degreeMinutesSecondsXOffsetInPixel = (int)(textStyle.Font.Size * 4);
            }
        }

        /// <summary>
        /// Provides properties for the true north star displaying.
        /// </summary>
        public PointStyle TrueNorthPointStyle
        {
            get
            {
                return trueNorthPointStyle;
            }
            set
            {
                trueNorthPointStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets elevationUnit.
        /// </summary>
        public DistanceUnit ElevationUnit
        {
            get { return elevationUnit; }
            set { elevationUnit = value; }
        }

        /// <summary>
        /// Gets the magnetic field filePathname.
        /// </summary>
        public string MagneticFieldFilePathName
        {
            // Read-only, so the path can be set only through the constructor.
            get { return magneticFieldFilePathName; }
        }

        /// <summary>
        /// Gets or sets elevation.
        /// </summary>
        public double Elevation
        {
            get { return elevation; }
            set { elevation = value; }
        }

        /// <summary>
        /// Gets or sets sample Datetime.
        /// </summary>
        public DateTime SampleDateTime
        {
            get { return sampleDateTime; }
            set
            {
                // Rejects dates outside the span the model supports; the constructor's
                // DateTime.Now default does not pass through this check.
                Validators.CheckDateTimeBeyondFileSupportLife(value);
                sampleDateTime = value;
            }
        }

        /// <summary>
        /// Gets the draw position of the Geomagnetic Declination Adornment Layer.
        /// </summary>
        /// <param name="canvas">canvas</param>
        /// <param name="adornmentWidth">adornmentWidth</param>
        /// <param name="adornmentHeight">adornmentHeight</param>
        /// <returns>ScreenPointF</returns>
        public override ScreenPointF GetDrawingLocation(GeoCanvas canvas, float adornmentWidth, float adornmentHeight)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            PointShape centerPoint;
            ScreenPointF northPoint;
            ScreenPointF startPoint = new ScreenPointF();

            // Each case maps a world reference point (extent centre, edge midpoint or corner) to
            // screen pixels, then moves 120 pixels inward on each axis that lies on an edge.
            // Screen Y grows downward, so upper locations add and lower ones subtract. Example:
            // UpperRight on an 800 × 600 canvas maps the corner to (800, 0) and yields (680, 120).
            switch (Location)
            {
                case AdornmentLocation.Center:
                    // Center uses the projected extent centre with no inset.
                    centerPoint = canvas.CurrentWorldExtent.GetCenterPoint();
                    startPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    break;
                case AdornmentLocation.CenterLeft:
                    centerPoint = new PointShape(canvas.CurrentWorldExtent.LowerLeftPoint.X, canvas.CurrentWorldExtent.GetCenterPoint().Y);
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X + BoundaryToCenterLength), northPoint.Y);
                    break;
                case AdornmentLocation.CenterRight:
                    centerPoint = new PointShape(canvas.CurrentWorldExtent.LowerRightPoint.X, canvas.CurrentWorldExtent.GetCenterPoint().Y);
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X - BoundaryToCenterLength), northPoint.Y);
                    break;
                case AdornmentLocation.LowerCenter:
                    // LowerRightPoint supplies only the bottom edge Y here.
                    centerPoint = new PointShape(canvas.CurrentWorldExtent.GetCenterPoint().X, canvas.CurrentWorldExtent.LowerRightPoint.Y);
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF(northPoint.X, (float)(northPoint.Y - BoundaryToCenterLength));
                    break;
                case AdornmentLocation.LowerLeft:
                    centerPoint = canvas.CurrentWorldExtent.LowerLeftPoint;
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X + BoundaryToCenterLength), (float)(northPoint.Y - BoundaryToCenterLength));
                    break;
                case AdornmentLocation.LowerRight:
                    centerPoint = canvas.CurrentWorldExtent.LowerRightPoint;
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X - BoundaryToCenterLength), (float)(northPoint.Y - BoundaryToCenterLength));
                    break;
                case AdornmentLocation.UpperCenter:
                    centerPoint = new PointShape(canvas.CurrentWorldExtent.GetCenterPoint().X, canvas.CurrentWorldExtent.UpperLeftPoint.Y);
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF(northPoint.X, (float)(northPoint.Y + BoundaryToCenterLength));
                    break;
                case AdornmentLocation.UpperLeft:
                    centerPoint = canvas.CurrentWorldExtent.UpperLeftPoint;
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X + BoundaryToCenterLength), (float)(northPoint.Y + BoundaryToCenterLength));
                    break;
                case AdornmentLocation.UpperRight:
                    centerPoint = canvas.CurrentWorldExtent.UpperRightPoint;
                    northPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, centerPoint, canvas.Width, canvas.Height);
                    startPoint = new ScreenPointF((float)(northPoint.X - BoundaryToCenterLength), (float)(northPoint.Y + BoundaryToCenterLength));
                    break;
            }

            // The pixel offsets are added for every location; for UseOffsets, which has no case,
            // they make up the whole result.
            return new ScreenPointF(startPoint.X + XOffsetInPixel, startPoint.Y + YOffsetInPixel);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time.
        /// </summary>
        /// <param name="pointFeature">The point feature.</param>
        /// <param name="elevation">Elevation of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">Sample date time</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            Validators.CheckParameterIsNotNull(pointFeature, "pointFeature");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");

            // The feature's shape must be a PointShape: the as-cast yields null for any other
            // shape, and reading X then throws.
            PointShape pointShape = pointFeature.GetShape() as PointShape;
            return GetMagneticDeclination(pointShape.X, pointShape.Y, elevation, elevationUnit, sampleDateTime);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time with the given magnetic field filePathName.
        /// </summary>
        /// <param name="pointFeature">The point feature.</param>
        /// <param name="elevation">Elevation of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample datetime.</param>
        /// <param name="magneticFieldFilePathName">The magnetic field filePathname.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            Validators.CheckParameterIsNotNull(pointFeature, "pointFeature");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            // The file is checked here and again in the x, y overload this forwards to.
            Validators.CheckFileIsExist(magneticFieldFilePathName);

            PointShape pointShape = pointFeature.GetShape() as PointShape;
            return GetMagneticDeclination(pointShape.X, pointShape.Y, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time with the given magnetic field stream.
        /// </summary>
        /// <param name="pointFeature">The point feature.</param>
        /// <param name="elevation">Elevation of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample datetime.</param>
        /// <param name="magneticFieldStream">The magnetic field stream.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(Feature pointFeature, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            Validators.CheckParameterIsNotNull(pointFeature, "pointFeature");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            Validators.CheckParameterIsNotNull(magneticFieldStream, "magneticFieldStream");

            // The caller's stream is forwarded as is; nothing in this chain closes it.
            PointShape pointShape = pointFeature.GetShape() as PointShape;
            return GetMagneticDeclination(pointShape.X, pointShape.Y, elevation, elevationUnit, sampleDateTime, magneticFieldStream);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            Validators.CheckParameterIsNotNull(point, "point");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");

            return GetMagneticDeclination(point.X, point.Y, elevation, elevationUnit, sampleDateTime);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <param name="magneticFieldFilePathName">Magnetic filePathname.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            Validators.CheckParameterIsNotNull(point, "point");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            // The path is checked here and again in the x, y overload it forwards to.
            Validators.CheckFileIsExist(magneticFieldFilePathName);

            return GetMagneticDeclination(point.X, point.Y, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <param name="magneticFieldStream">The magnetic field stream.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(PointShape point, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            Validators.CheckParameterIsNotNull(point, "point");
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            Validators.CheckParameterIsNotNull(magneticFieldStream, "magneticFieldStream");

            return GetMagneticDeclination(point.X, point.Y, elevation, elevationUnit, sampleDateTime, magneticFieldStream);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time.
        /// </summary>
        /// <param name="x">The x value of a given point.</param>
        /// <param name="y">The y value of a given point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime)
        {
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            // Without a file or stream, the IGRF11 resource bytes are wrapped in a memory stream
            // as the field model.
            MemoryStream memoryStream = new MemoryStream(Resources.IGRF11);
            return GetMagneticDeclination(x, y, elevation, elevationUnit, sampleDateTime, memoryStream);
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time with the given magnetic field filePathName.
        /// </summary>
        /// <param name="x">The x value of a given point.</param>
        /// <param name="y">The y value of a given point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <param name="magneticFieldFilePathName">Magnetic filePathname.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, string magneticFieldFilePathName)
        {
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            Validators.CheckFileIsExist(magneticFieldFilePathName);

            // The file is opened read-only and shared for reading, and closed once the stream
            // overload returns.
            using (FileStream fileStream = new FileStream(magneticFieldFilePathName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return GetMagneticDeclination(x, y, elevation, elevationUnit, sampleDateTime, fileStream);
            }
        }

        /// <summary>
        /// Gets Geomagnetic Declination instance which contains calculating results of a given point,height and sample time with the given magnetic field stream.
        /// </summary>
        /// <param name="x">The x value of a given point.</param>
        /// <param name="y">The y value of a given point.</param>
        /// <param name="elevation">The height of the specified position.</param>
        /// <param name="elevationUnit">Elevation unit.</param>
        /// <param name="sampleDateTime">The sample DateTime.</param>
        /// <param name="magneticFieldStream">Magnetic stream.</param>
        /// <returns>MagneticDeclination</returns>
        public static MagneticDeclination GetMagneticDeclination(double x, double y, double elevation, DistanceUnit elevationUnit, DateTime sampleDateTime, Stream magneticFieldStream)
        {
            Validators.CheckParameterIsNotNull(sampleDateTime, "sampleDateTime");
            Validators.CheckParameterIsNotNull(magneticFieldStream, "magneticFieldStream");

            // x is longitude and y latitude, both in decimal degrees; the model is read from the
            // stream as given.
            int zoneNum = 0;
            double centralMeridian = 0;
            string zone = string.Empty;
            PointShape centerPoint = new PointShape(x, y);
            DeclinationResult declinationResult = new DeclinationResult();
            // The calculation takes feet, so any unit is converted first; 1 metre becomes about
            // 3.28 feet.
            double feetElevation = Conversion.ConvertMeasureUnits(elevation, elevationUnit, DistanceUnit.Feet);

            // Latitude (Y) is passed before longitude (X); the declination and its yearly change
            // come back in declinationResult through the ref argument.
            DeclinationCalculation geomagnetism = new DeclinationCalculation();
            //Calculate magnetic declination
            geomagnetism.CalculateGeomagneticNorthOffsetInDegree(magneticFieldStream, sampleDateTime, centerPoint.Y, centerPoint.X, (float)feetElevation, ref declinationResult);

            //Calculate grid north offset
            zone = CalculateUTMZone(centerPoint, ref zoneNum);
            // The zone string and the number set by reference in CalculateUTMZone together select
            // the central meridian.
            centralMeridian = CalculateCentralMeridian(zone, zoneNum);

            // GridNorthInDegree is the grid angle from the point's distance to the central
            // meridian and latitude, not a magnetic value.
            return new MagneticDeclination { MagneticNorthInDegree = declinationResult.Declination, ChangedByYear = declinationResult.DecChangeYear, CentralMeridian = centralMeridian, Zone = zone, GridNorthInDegree = CalculateGeomagneticNorthOffsetInDegree(centerPoint, centralMeridian) };
        }

        /// <summary>
        /// Draws GeomagnetismLayer.
        /// </summary>
        /// <param name="canvas">Canvas of the map</param>
        /// <param name="labelsInAllLayers">Labels as simple shapes</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Only the three line styles are checked, since the Draw methods below dereference
            // them.
            Validators.CheckParameterIsNotNull(gridNorthLineStyle, "GridNorthLineStyle");
            Validators.CheckParameterIsNotNull(magneticNorthLineStyle, "MagneticNorthLineStyle");
            Validators.CheckParameterIsNotNull(trueNorthLineStyle, "TrueNorthLineStyle");

            // When hidden, nothing is computed and the offset fields keep their earlier values.
            if (IsVisible)
            {
                canvasCenterPoint = canvas.CurrentWorldExtent.GetCenterPoint();
                // For maps not in decimal degrees, ProjectionToDecimalDegrees must already be set,
                // because the centre is converted through it here.
                if (canvas.MapUnit != GeographyUnit.DecimalDegree && canvasCenterPoint != null)
                {
                    canvasCenterPoint = projectionToDecimalDegrees.ConvertToExternalProjection(canvasCenterPoint) as PointShape;
                }

                // TrueNorthLineLength is 90, so this rectangle spans longitudes −180 to 180 and
                // latitudes −90 to 90; a centre outside it draws nothing.
                RectangleShape rectangleShape = new RectangleShape(-180, TrueNorthLineLength, 180, -90);
                if (rectangleShape.Contains(canvasCenterPoint))
                {
                    MagneticDeclination magneticDeclination;
                    // A path given to the constructor is checked for existence on every draw; with
                    // no path the IGRF11 overload is used.
                    if (!string.IsNullOrEmpty(magneticFieldFilePathName))
                    {
                        Validators.CheckFileIsExist(magneticFieldFilePathName);
                        magneticDeclination = GetMagneticDeclination(canvasCenterPoint, elevation, elevationUnit, sampleDateTime, magneticFieldFilePathName);
                    }
                    else
                    {
                        magneticDeclination = GetMagneticDeclination(canvasCenterPoint, elevation, elevationUnit, sampleDateTime);
                    }

                    // All three lines start from this one origin.
                    ScreenPointF trueNorthStartPoint = GetDrawingLocation(canvas, XOffsetInPixel, YOffsetInPixel);
                    // Label sides follow the declination sign: for zero or negative declination
                    // the GN label shifts 12 pixels and the grid degree label 36 pixels to the
                    // right, while the magnetic degree label, which subtracts this offset, moves
                    // 36 to the left; for positive declination the sides swap.
                    gridNorthTextLocationXoffset = magneticDeclination.MagneticNorthInDegree <= 0 ? gridNorthTextXOffsetInPixel : -gridNorthTextXOffsetInPixel;
                    gridNorthDegreeLocationXoffset = magneticDeclination.MagneticNorthInDegree <= 0 ? degreeMinutesSecondsXOffsetInPixel : -degreeMinutesSecondsXOffsetInPixel;
                    // Only the sign of this value is read: a declination under 90 degrees in size
                    // gives a negative value and puts the MN label above the tip; 90 or more puts
                    // it below.
                    magneticNorthTextLocationYoffset = Math.Abs(magneticDeclination.MagneticNorthInDegree) < TrueNorthLineLength ? -(int)textStyle.Font.Size : (int)textStyle.Font.Size;
                    // True north is drawn first, then magnetic, then grid, so the text style is
                    // left with TextColumnName "GridNorth" after each draw.
                    DrawTrueNorth(trueNorthStartPoint, TrueNorthLineLength, canvas);
                    DrawMagneticNorth(trueNorthStartPoint, MagneticNorthLineLength, magneticDeclination.MagneticNorthInDegree, canvas);
                    DrawGridNorth(trueNorthStartPoint, GirdNorthLineLength, magneticDeclination.GridNorthInDegree, canvas);
                }
            }
        }

        /// <summary>
        /// Draws a vertical line of the given pixel length up from the origin. Both ends are
        /// converted to world coordinates because LineStyle.Draw takes world shapes.
        /// </summary>
        private void DrawTrueNorth(ScreenPointF startPoint, double length, GeoCanvas canvas)
        {
            ScreenPointF trueNorthTipPoint = new ScreenPointF(startPoint.X, (float)(startPoint.Y - length));
            Vertex trueNorthBasisLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, startPoint, canvas.Width, canvas.Height));
            Vertex trueNorthTipLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, trueNorthTipPoint, canvas.Width, canvas.Height));

            trueNorthLineStyle.Draw(new[] { new LineShape(new[] { trueNorthBasisLocation, trueNorthTipLocation }) }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            // The star is drawn directly in screen space, in a rectangle at the tip X and 9 pixels
            // above the tip, sized by the style's SymbolSize.
            trueNorthPointStyle.DrawSample(canvas, new DrawingRectangleF(trueNorthTipPoint.X, trueNorthTipPoint.Y - StarToTrueNorthLineDistance, trueNorthPointStyle.SymbolSize, trueNorthPointStyle.SymbolSize));
        }

        /// <summary>
        /// Draws the grid-north line at the grid angle, then the GN label, the DMS value, a short
        /// separator rule and the mils value beside it, placed using the offsets DrawCore set.
        /// </summary>
        private void DrawGridNorth(ScreenPointF gridNorthLineStartPoint, double length, double offsetInDegree, GeoCanvas canvas)
        {
            /*Drawing Steps:
            * First, calculate the GridNorth Line end point and label location.
            * Second, draw the line.
            * Third, draw the strings.
            * Fourth, draw degree minutes sencond and mils.*/

            bool isWest = offsetInDegree < 0;
            // Both the DMS text and the mils text keep the sign of the angle.
            DegreesMinutesSeconds degreesMinutesSeconds = DecimalDegreesHelper.GetDegreesMinutesSecondsFromDecimalDegree(offsetInDegree);
            // GetMilsFromDegree truncates, so −0.643 degrees gives −11 mils.
            string mils = string.Format("{0} {1}", GetMilsFromDegree(offsetInDegree).ToString(CultureInfo.InvariantCulture), "MILS");
            // Converts to a clockwise bearing in radians within [0, 2π).
            double offset = GetOffsetDegree(offsetInDegree);
            ScreenPointF lineEndPoint;

            // A zero angle skips the slope path and draws straight up.
            if (offset != 0)
            {
                // k is the screen slope of the turned line and b its intercept, chosen so the line
                // passes through the origin point.
                double k = GetLineGradient(offset);
                double b = gridNorthLineStartPoint.Y - k * gridNorthLineStartPoint.X;
                // GetPointOnline returns the point at the given pixel distance along that line,
                // reflected to the left for a negative angle.
                var point = GetPointOnline(k, b, gridNorthLineStartPoint.X, gridNorthLineStartPoint.Y, length, isWest);
                lineEndPoint = new ScreenPointF(point.X, point.Y);
            }
            else
            {
                lineEndPoint = new ScreenPointF(gridNorthLineStartPoint.X, (float)(gridNorthLineStartPoint.Y - length));
            }

            // The screen ends go back to world coordinates through the current extent, as
            // LineStyle.Draw expects.
            Vertex gridNorthBasisLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, gridNorthLineStartPoint, canvas.Width, canvas.Height));
            Vertex gridNorthTipLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, lineEndPoint, canvas.Width, canvas.Height));

            float degreeLocationX = gridNorthLineStartPoint.X + gridNorthDegreeLocationXoffset;
            // Two thirds of the way from origin to tip vertically: an origin at Y 120 and a
            // 60-pixel line ending at Y 60 give 80.
            float degreeLocationY = (lineEndPoint.Y - gridNorthLineStartPoint.Y) / 3 * 2 + gridNorthLineStartPoint.Y;
            // The rule starts one seventh of the degree offset from the origin, using integer
            // division (36 / 7 = 5), one font size below the degree label, and runs 1.8 times the
            // offset (64.8 pixels) further. With origin X 680 it spans 685 to 749.8 under the
            // label at 716.
            ScreenPointF lineSplitPoint1 = new ScreenPointF(gridNorthLineStartPoint.X + gridNorthDegreeLocationXoffset / 7, degreeLocationY + textStyle.Font.Size);
            ScreenPointF lineSplitPoint2 = new ScreenPointF(lineSplitPoint1.X + gridNorthDegreeLocationXoffset * 1.8f, lineSplitPoint1.Y);
            // GN sits beside the origin X by the text offset and half a font size above the tip.
            ScreenPointF gridNorthLabelLocation = new ScreenPointF(gridNorthLineStartPoint.X + gridNorthTextLocationXoffset, lineEndPoint.Y - textStyle.Font.Size / 2);

            gridNorthLineStyle.Draw(new[] { new LineShape(new[] { gridNorthBasisLocation, gridNorthTipLocation }) }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // TextStyle draws the value stored under its TextColumnName, so the column is set
            // first and each feature below stores its text under that same key.
            textStyle.TextColumnName = "GridNorth";
            //1, Gird North text
            Feature gridNorthFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, gridNorthLabelLocation, canvas.Width, canvas.Height));
            // The constant label text, stored under the column just set.
            gridNorthFeature.ColumnValues.Add("GridNorth", "GN");
            textStyle.Draw(new[] { gridNorthFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            //2, gird north value
            Feature lineEndPointLabelFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(degreeLocationX, degreeLocationY), canvas.Width, canvas.Height));
            // The DMS text of the grid angle, at the two-thirds point beside the line.
            lineEndPointLabelFeature.ColumnValues.Add("GridNorth", degreesMinutesSeconds.ToString());
            textStyle.Draw(new[] { lineEndPointLabelFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            
            //3 ,gird north value with the minutes and seconds
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, gridNorthLineStyle.OuterPen, gridNorthLineStyle.OuterPenDrawingLevel, 0, 0);
            // After the outer pen, the inner and center pens stroke the same rule, layering it the
            // way the style draws its main line.
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, gridNorthLineStyle.InnerPen, gridNorthLineStyle.InnerPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, gridNorthLineStyle.CenterPen, gridNorthLineStyle.CenterPenDrawingLevel, 0, 0);

            // The mils text goes two font sizes below the degree label, so the rule lies between
            // the two.
            Feature llineendPointlabelFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(degreeLocationX, degreeLocationY + 2 * textStyle.Font.Size), canvas.Width, canvas.Height));
            llineendPointlabelFeature.ColumnValues.Add("GridNorth", mils);
            textStyle.Draw(new[] { llineendPointlabelFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
        }

        /// <summary>
        /// Draws the magnetic-north line at the declination, then the MN label at its tip, the DMS
        /// value, a separator rule and the mils value, on the side opposite the grid labels.
        /// </summary>
        private void DrawMagneticNorth(ScreenPointF magneticNorthLineStartPoint, double length, double offsetInDegree, GeoCanvas canvas)
        {
            /*Drawing Steps:
             * First, calculate the MagneticNorth Line end point and label location.
             * Second, draw the line.
             * Third, draw the strings.
             * Fourth, draw degree minutes sencond and mils.*/

            bool isWest = offsetInDegree < 0;
            // Bearing in radians, then the slope and intercept of the magnetic line through the
            // origin, as for grid north.
            double trueNorthOffset = GetOffsetDegree(offsetInDegree);
            double k = GetLineGradient(trueNorthOffset);
            double b = magneticNorthLineStartPoint.Y - k * magneticNorthLineStartPoint.X;
            DegreesMinutesSeconds degreesMinutesSeconds = DecimalDegreesHelper.GetDegreesMinutesSecondsFromDecimalDegree(offsetInDegree);
            // Mils use the same truncating conversion as the grid label.
            string mils = string.Format("{0} {1}", GetMilsFromDegree(offsetInDegree).ToString(CultureInfo.InvariantCulture), "MILS");
            // Tip of the 75-pixel line. Example: origin (680, 120) and declination −10 give a
            // bearing of 350°, a slope of about −5.67, the right-hand point (693.0, 46.1) and,
            // reflected for the west, a tip at (667.0, 46.1).
            PointF point = GetPointOnline(k, b, magneticNorthLineStartPoint.X, magneticNorthLineStartPoint.Y, length, isWest);

            Vertex magneticNorthBasisLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, magneticNorthLineStartPoint, canvas.Width, canvas.Height));
            Vertex magneticNorthTipLocation = new Vertex(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(point.X, point.Y), canvas.Width, canvas.Height));

            ScreenPointF magneticNorthLabelLocation;
            float degreeLocationY;
            float degreeLocationX;

            // For declinations under 90 degrees, the degree label sits three quarters of the way
            // from origin to tip and MN 6.5 pixels above the tip (half the 9-point font plus 2);
            // the example tip (667.0, 46.1) puts the degree point at (670.2, 64.6).
            if (magneticNorthTextLocationYoffset < 0)
            {
                degreeLocationY = (point.Y - magneticNorthLineStartPoint.Y) / 4 * 3 + magneticNorthLineStartPoint.Y;
                degreeLocationX = (point.X - magneticNorthLineStartPoint.X) / 4 * 3 + magneticNorthLineStartPoint.X;
                magneticNorthLabelLocation = new ScreenPointF(point.X, point.Y - textStyle.Font.Size / 2 - 2);
            }
            else
            {
                // For 90 degrees or more the line points downward, so the degree point moves to a
                // quarter of the way along and 22 pixels up (two font sizes plus 4), and MN goes
                // below the tip.
                degreeLocationY = (point.Y - magneticNorthLineStartPoint.Y) / 4 + magneticNorthLineStartPoint.Y - (textStyle.Font.Size * 2 + 4);
                degreeLocationX = (point.X - magneticNorthLineStartPoint.X) / 4 + magneticNorthLineStartPoint.X;
                magneticNorthLabelLocation = new ScreenPointF(point.X, point.Y + textStyle.Font.Size / 2 + 2);
            }

            // The rule runs from the degree point against the sign of the grid degree offset, so
            // magnetic text sits opposite the grid text; 36 / 7 is again integer division.
            ScreenPointF lineSplitPoint1 = new ScreenPointF(degreeLocationX - gridNorthDegreeLocationXoffset / 7, degreeLocationY + textStyle.Font.Size);
            ScreenPointF lineSplitPoint2 = new ScreenPointF(lineSplitPoint1.X - gridNorthDegreeLocationXoffset * 1.8f, lineSplitPoint1.Y);

            magneticNorthLineStyle.Draw(new[] { new LineShape(new[] { magneticNorthBasisLocation, magneticNorthTipLocation }) }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            // Overwrites the shared text style's column name before the magnetic labels are drawn.
            textStyle.TextColumnName = "MagneticNorth";
            //1, Magnetic North text                        
            Feature magneticNorthFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, magneticNorthLabelLocation, canvas.Width, canvas.Height));
            magneticNorthFeature.ColumnValues.Add("MagneticNorth", "MN");
            textStyle.Draw(new[] { magneticNorthFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());

            //2, magnetic north degrees value
            Feature lineEndPointLabelFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(degreeLocationX - gridNorthDegreeLocationXoffset, degreeLocationY), canvas.Width, canvas.Height));
            lineEndPointLabelFeature.ColumnValues.Add("MagneticNorth", degreesMinutesSeconds.ToString());
            textStyle.Draw(new[] { lineEndPointLabelFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            
            //3, magnetic north value with minutes and seconds
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, magneticNorthLineStyle.OuterPen, magneticNorthLineStyle.OuterPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, magneticNorthLineStyle.InnerPen, magneticNorthLineStyle.InnerPenDrawingLevel, 0, 0);
            canvas.DrawLine(new[] { lineSplitPoint1, lineSplitPoint2 }, magneticNorthLineStyle.CenterPen, magneticNorthLineStyle.CenterPenDrawingLevel, 0, 0);

            // The mils label goes two font sizes below the degree label, shifted by the same
            // reversed offset.
            Feature llineendPointlabelFeature = new Feature(ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, new ScreenPointF(degreeLocationX - gridNorthDegreeLocationXoffset, degreeLocationY + textStyle.Font.Size * 2), canvas.Width, canvas.Height));
            llineendPointlabelFeature.ColumnValues.Add("MagneticNorth", mils);
            textStyle.Draw(new[] { llineendPointlabelFeature }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
        }

        /// <summary>
        /// Returns a zone's central meridian in degrees. The six special zones get the midpoints of
        /// the longitude ranges CalculateUTMZone gives them: 31 V covers 0 to 3, so 1.5; 32 V
        /// covers 3 to 12, so 7.5; the X zones cover 0–9, 9–21, 21–33 and 33–42. Every other zone
        /// uses 6 × zoneNum − 183, so zone 32 gives 9 and zone 18 gives −75. UPS zone strings also
        /// reach that formula, with the number computed from longitude.
        /// </summary>
        private static double CalculateCentralMeridian(string zoneString, int zoneNum)
        {
            double centralMeridian = 0;
            if (zoneString == "31 V")
            {
                centralMeridian = 1.5;
            }
            else if (zoneString == "32 V")
            {
                centralMeridian = 7.5;
            }
            else if (zoneString == "31 X")
            {
                centralMeridian = 4.5;
            }
            else if (zoneString == "33 X")
            {
                centralMeridian = 15;
            }
            else if (zoneString == "35 X")
            {
                centralMeridian = 27;
            }
            else if (zoneString == "37 X")
            {
                centralMeridian = 37.5;
            }
            else
            {
                centralMeridian = 6 * zoneNum - 183;
            }

            return centralMeridian;
        }

        /// <summary>
        /// Returns a UTM zone string such as "32 T" from a longitude and latitude in degrees and
        /// sets zoneNum by reference for CalculateCentralMeridian; polar points get UPS labels
        /// instead.
        /// </summary>
        private static string CalculateUTMZone(PointShape centerPoint, ref int zoneNum)
        {
            string zone = string.Empty;
            //Calculate Universal Transverse Mercator zone number.
            if (centerPoint.X < 0)
            {
                // West of Greenwich: longitude −75 gives floor(105 / 6) + 1 = 18.
                zoneNum = Convert.ToInt32(Math.Floor((180 + centerPoint.X) / 6) + 1);
            }
            else
            {
                // Longitude 0 and east: longitude 10 gives floor(10 / 6) + 31 = 32.
                zoneNum = Convert.ToInt32(Math.Floor((centerPoint.X) / 6) + 31);
            }

            // Latitudes from −80 to 84 get a letter; outside that range the point gets a UPS
            // label.
            if ((centerPoint.Y >= -80) & (centerPoint.Y <= 84))
            {
                // Each letter covers 8 degrees from −80: latitude 40 gives floor(120 / 8) + 1 =
                // 16, the 16th letter T, so (10, 40) becomes "32 T". The string ends in X twice so
                // that latitudes from 80 to 84 still map to X.
                int letterindex = Convert.ToInt32(Math.Floor((centerPoint.Y + 80) / 8) + 1);
                string letters = "CDEFGHJKLMNPQRSTUVWXX";
                string zoneletter = letters.Substring(letterindex - 1, 1);
                // The V and X bands replace the number for set longitude ranges, matching the
                // special cases in CalculateCentralMeridian.
                if (zoneletter == "V")
                {
                    if (centerPoint.X > 0 && centerPoint.X <= 3)
                    {
                        zone = "31 V";
                    }
                    else if (centerPoint.X > 3 && centerPoint.X < 12)
                    {
                        zone = "32 V";
                    }
                    else
                    {
                        zone = zoneNum.ToString(CultureInfo.InvariantCulture) + " " + zoneletter;
                    }
                }
                else if (zoneletter == "X")
                {
                    if (centerPoint.X > 0 && centerPoint.X <= 9)
                    {
                        zone = "31 X";
                    }
                    else if (centerPoint.X > 9 && centerPoint.X <= 21)
                    {
                        zone = "33 X";
                    }
                    else if (centerPoint.X > 21 && centerPoint.X <= 33)
                    {
                        zone = "35 X";
                    }
                    else if (centerPoint.X > 33 && centerPoint.X < 42)
                    {
                        zone = "37 X";
                    }
                    else
                    {
                        zone = zoneNum.ToString(CultureInfo.InvariantCulture) + " " + zoneletter;
                    }
                }
                else
                {
                    zone = zoneNum.ToString(CultureInfo.InvariantCulture) + " " + zoneletter;
                }
            }
            else if ((centerPoint.Y < -80) && (centerPoint.X < 0))
            {
                // Outside the band, the side of Greenwich picks A or B in the south and Y or Z in
                // the north; a longitude of exactly 0 matches none of these, and the zone stays
                // empty.
                zone = "UPS A";
            }
            else if ((centerPoint.Y < -80) && (centerPoint.X > 0))
            {
                zone = "UPS B";
            }
            else if ((centerPoint.Y > 84) && (centerPoint.X < 0))
            {
                zone = "UPS Y";
            }
            else if ((centerPoint.Y > 84) && (centerPoint.X > 0))
            {
                zone = "UPS Z";
            }

            return zone;
        }

        /// <summary>
        /// Computes the grid angle in degrees as atan(tan(Δλ) × sin φ), where Δλ is the longitude
        /// difference from the central meridian and φ the latitude; outside latitudes −80 to 84 it
        /// returns 0. Example: (10, 40) with meridian 9 gives Δλ 1, 0.01746 × 0.6428 = 0.01122,
        /// atan 0.643, then −0.643, since positive results for non-negative longitude are negated.
        /// </summary>
        private static double CalculateGeomagneticNorthOffsetInDegree(PointShape centerPoint, double centralMeridian)
        {
            double tans = 0;
            double dLoneDiff = 0;
            string lonMark = "";
            double offsetnorthangle = 0;
            if (centerPoint.X < 0)
            {
                // West of Greenwich the difference is made positive through NegtiveToPostion,
                // which rounds to whole degrees: (−77, 40) with meridian −75 gives Δλ 2 and a
                // result of about 1.286, left positive.
                if ((centerPoint.X - centralMeridian) < 0)
                {
                    dLoneDiff = Convert.ToDouble(NegtiveToPostion((double)(centerPoint.X - centralMeridian)));
                    lonMark = "E";
                }
                else
                {
                    // At or east of the meridian in the west: −74 with meridian −75 gives 75 − 74
                    // = 1.
                    dLoneDiff = Convert.ToDouble(NegtiveToPostion(centralMeridian) - NegtiveToPostion(centerPoint.X));
                    lonMark = "E";
                }
            }
            else
            {
                // For longitude 0 and east the signed difference is used unrounded.
                dLoneDiff = Convert.ToDouble(centerPoint.X - centralMeridian);
                lonMark = "W";
            }

            if (centerPoint.Y >= -80 & centerPoint.Y <= 84)
            {
                tans = Math.Tan((dLoneDiff * Math.PI) / 180);
                double sins = Math.Sin((centerPoint.Y * Math.PI) / 180);
                double angle = tans * sins;
                offsetnorthangle = Math.Atan(angle) * 180 / Math.PI;
                // Only positive results change sign here; a negative result for non-negative
                // longitude keeps its sign.
                if (lonMark.Equals("W") && offsetnorthangle > 0)
                {
                    offsetnorthangle = -offsetnorthangle;
                }

                return offsetnorthangle;
            }

            return 0;
        }

        /// <summary>
        /// Rounds the value to the nearest Int32 with Convert.ToInt32 (halves to even) and returns
        /// its size: −2.4 gives 2 and 0 gives 0.
        /// </summary>
        private static int NegtiveToPostion(object Test)
        {
            int ints = 0;
            if (Convert.ToInt32(Test) > 0)
            {
                ints = Convert.ToInt32(Test);
            }
            else
            {
                ints = Convert.ToInt32(Test) * -1;
            }

            return ints;
        }

        /// <summary>
        /// Scales then truncates toward zero: 1.286 degrees × 17.78 = 22.86 gives 22 mils.
        /// </summary>
        private int GetMilsFromDegree(double degree)
        {
            return (int)(DegreeToMils * degree);
        }

        /// <summary>
        /// Turns a signed angle in degrees, positive clockwise from north, into a clockwise bearing
        /// in radians in [0, 2π): −10 becomes 350 and then about 6.109.
        /// </summary>
        private double GetOffsetDegree(double offTrueNorth)
        {
            if (offTrueNorth < 0)
            {
                offTrueNorth = 360 + offTrueNorth;
            }

            double offSet = offTrueNorth / 180 * Math.PI;
            // Zero stays exactly zero, the value DrawGridNorth tests for its straight-up case.
            if (offTrueNorth == 0)
            {
                offSet = 0;
            }

            return offSet;
        }

        /// <summary>
        /// Calculates the point on the line at the given distance from the original point.
        /// </summary>
        /// <param name="lineGradient">Gradient of the line.</param>
        /// <param name="lineIntercept">Intercept of the line.</param>
        /// <param name="centerPointX">The X value of original point.</param>
        /// <param name="centerPointY">The Y value of original point.</param>
        /// <param name="length">The distance between the original point and new point.</param>
        /// <param name="iswest">The iswest value.</param>
        /// <returns>point shape</returns>
        private PointF GetPointOnline(double lineGradient, double lineIntercept, double centerPointX, double centerPointY, double length, bool iswest)
        {
            double x1, y1;
            // Substitutes y = kx + b into the circle of radius length around the centre point,
            // giving a·x² − b·x + c = 0 with these coefficients; b here is the negated linear
            // term.
            double c = centerPointX * centerPointX + (lineIntercept - centerPointY) * (lineIntercept - centerPointY) - length * length;
            double a = 1 + lineGradient * lineGradient;
            double b = 2 * centerPointX - 2 * lineGradient * (lineIntercept - centerPointY);
            // The line passes through the centre, so for any positive length the discriminant is
            // positive.
            double delta = Math.Sqrt(b * b - 4 * a * c);
            // The larger root is taken, the intersection to the right of the centre, and its Y
            // follows from the line.
            x1 = (b + delta) / (2 * a);
            y1 = lineGradient * x1 + lineIntercept;
            PointF point = new PointF((float)x1, (float)y1);

            // For west bearings the right-hand point is reflected about the centre X with Y kept;
            // this relies on GetLineGradient returning, for bearings past π, the slope of the
            // mirrored bearing 2π − θ.
            if (iswest)
            {
                point.X = (float)(centerPointX - (point.X - centerPointX));
            }

            return point;
        }

        /// <summary>
        /// Returns the screen slope (Y grows downward) of a line at bearing θ clockwise from up.
        /// For θ in (0, π) it is −cot θ: 10° gives −5.67 and 100° gives 0.176. For θ in (π, 2π) it
        /// is cot θ, the slope of the mirrored bearing 2π − θ, so 350° also gives −5.67.
        /// </summary>
        private double GetLineGradient(double degree)
        {
            /*Because the gradient want to 90 when the degree is 90 or 270.
             * So I use the tan(degree-90 degree)*/
            double k;
            if (degree > Math.PI / 2 && degree < Math.PI)
            {
                k = Math.Tan(degree - Math.PI / 2);
            }
            else if (degree > Math.PI * 3 / 2 && degree < Math.PI * 2)
            {
                k = -Math.Tan(degree - Math.PI * 3 / 2);
            }
            else if (degree > 0 && degree < Math.PI / 2)
            {
                k = -Math.Tan(Math.PI / 2 - degree);
            }
            else
            {
                // Takes bearings in (π, 3π/2) and the exact boundary values; the result is near 0
                // for π/2 and 3π/2 (horizontal) and very large for 0 and π (near vertical).
                k = Math.Tan(Math.PI * 3 / 2 - degree);
            }

            return k;
        }
    }
}
