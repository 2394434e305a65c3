/*
 * Draws a horizontal scale bar with labeled ticks on a map canvas. DrawCore first calls
 * UpdateScale, which measures the ground distance across the canvas width at mid-height, rebuilds
 * the value tables of the active unit family, and sets the needToRefresh and isMeaningfulScale
 * flags. Refresh then reads that shared state. It asks the tick builders for candidate ticks,
 * which are filtered by pixel range and thinned by RemoveGap, and picks the coarser or finer unit
 * of the family. It turns the ticks into segment rectangles, optionally draws a mask behind them,
 * and draws the bars, tick lines, numbers and unit label. Because Refresh depends on
 * screenLocation, the tables and both flags, UpdateScale must run before it on every draw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Implements an ScaleBarAdornmentLayer.
    /// Represents an adornment like latitude scale bar which used to display distance or the scale of a map unit. 
    /// Five units of measurement are available: feet, meters, kilometers, miles and nautical miles. 
    /// </summary>
    [Serializable]
    public class ScaleBarAdornmentLayer : AdornmentLayer
    {
        /// <summary>
        /// Sets the defaults the drawing code relies on: black text and bar, a white mask with a
        /// black outline, lower-left placement, an 8-pixel bar, empty value tables, a 392-pixel
        /// limit on tick offsets and a one-decimal number format. Refresh indexes displayUnitString
        /// by the five keys added at the end, so each of them must stay present.
        /// </summary>
        public ScaleBarAdornmentLayer()
        {
            textColor = GeoColor.StandardColors.Black;
            barBrush = new GeoSolidBrush(GeoColor.StandardColors.Black);
            maskBrush = new GeoSolidBrush(GeoColor.StandardColors.White);
            maskContour = new GeoPen(GeoColor.StandardColors.Black);
            Location = AdornmentLocation.LowerLeft;
            // The font size also drives the vertical layout: with size 7, fontRatio is 1 and the
            // bar top sits 7 + 5 + 4 + 1 = 17 pixels below the box top.
            font = new GeoFont("Microsoft Sans Serif", 7, DrawingFontStyles.Bold);
            thickness = 8;
            feetValues = new FeetValues();
            milesValues = new MilesValues();
            metersValues = new MetersValues();
            kilometersValues = new KiloMetersValues();
            nauticalMilesValues = new NauticalMilesValues();
            // maxWidth is the exclusive upper bound on tick offsets in the tick builders; width
            // and height are the box size passed to GetDrawingLocation when UpdateScale places the
            // bar.
            maxWidth = 392;
            width = 392;
            height = barScaleHeight;
            isMeaningfulScale = true;
            // With "0.0", a tick value of 0.5 renders as "0.5" and a tick value of 100 as "100.0".
            numberFormat = "0.0";

            // Keys are fixed lookup names used by Refresh; values are the labels drawn after the
            // last tick, so a caller can retitle a unit by assigning a new value to an existing
            // key.
            displayUnitString = new Dictionary<string, string>();
            displayUnitString.Add("Meter", "Meters");
            displayUnitString.Add("Feet", "Feet");
            displayUnitString.Add("Kilometer", "KM");
            displayUnitString.Add("Mile", "Miles");
            displayUnitString.Add("NauticalMile", "NM");
        }

        #region Properties
        

        /// <summary>
        /// Gets or sets the current <see cref="Projection"/> to convert the bounding box which is in the decimal degree value.
        /// </summary>
        public Projection ProjectionToDecimalDegrees
        {
            get { return projectionToDecimalDegrees; }
            // Only a Proj4Projection or a ManagedProj4Projection is stored, each after its
            // parameter string passes the validator. A value of any other type, including null,
            // leaves the current projection in place.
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
        /// Gets a string collection contains the names of supported display unit
        /// </summary>
        public Dictionary<string, string> DisplayUnitString
        {
            // Returns the live field rather than a copy, so changes made through it show up in the
            // next draw.
            get { return displayUnitString; }
        }

        /// <summary>
        /// Gets or sets the unit system displayed in this scale bar
        /// </summary>
        public UnitSystem UnitFamily
        {
            get { return unitFamily; }
            // Both switch statements handle only Imperial, Metric and NauticalMile. UpdateScale
            // rebuilds the tables of this family, and Refresh compares that family's two unit
            // tables.
            set { unitFamily = value; }
        }

        /// <summary>
        /// Gets or sets the number format string
        /// </summary>
        public string NumberFormat
        {
            get { return numberFormat; }
            // "d" and "x", in either case, make Refresh cast each tick value to int before
            // formatting. Any other string goes to double.ToString, so an invalid format fails
            // only when the bar is drawn.
            set { numberFormat = value; }
        }

        /// <summary>
        /// Gets or sets the font that use to draw the scale value in the scale bar.
        /// </summary>
        public GeoFont Font
        {
            get { return font; }
            // font.Size sets the vertical layout: numbers sit font.Size below the box top, the bar
            // starts font.Size + 5 + 4 + fontRatio below it, and fontRatio is font.Size / 5,
            // rounded.
            set { font = value; }
        }

        /// <summary>
        /// Gets or set the <see cref="GeoColor"/> of the font.
        /// </summary>
        public GeoColor TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        /// <summary>
        /// Gets or sets the thickness in pixel of the bar.
        /// </summary>
        public int Thickness
        {
            get { return thickness; }
            // Besides the bar height, this value moves the unit label down by half of it and makes
            // the mask taller by all of it.
            set { thickness = value; }
        }

        /// <summary>
        /// Gets or sets the max width of whole scale bar
        /// </summary>
        public int MaxWidth
        {
            get { return maxWidth; }
            // Candidate ticks at or beyond this pixel offset from the bar start are dropped. With
            // the default 392, an offset of 392 is excluded and one of 391 is kept.
            set { maxWidth = value; }
        }
        /// <summary>
        /// Gets or sets the brush that fills the bar of the scale.
        /// </summary>
        public GeoBrush BarBrush
        {
            get { return barBrush; }
            // Every segment rectangle is filled with this brush, including those that the
            // alternate brush later paints over in part.
            set { barBrush = value; }
        }

        /// <summary>
        /// Gets or sets the alternate bar brush which fills every alternate bar after the initial one of the scale.
        /// If this property is <c>null</c>, all the bars, including the initial bar, are filled with the main bar brush .
        /// </summary>
        public GeoBrush AlternateBarBrush
        {
            get { return alternateBarBrush; }
            // Refresh paints this brush over the main fill rather than in its place. The first
            // rectangle never gets it, and later rectangles get it on a strip to their right.
            set { alternateBarBrush = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="GeoBrush"/> which is used to draw the mask if it is existed.
        /// </summary>
        public GeoBrush MaskBrush
        {
            get { return maskBrush; }
            set { maskBrush = value; }
        }

        /// <summary>
        /// Gets or sets whether the mask will be drawn as the background of the ScaleBarAdornmentLayer
        /// </summary>
        public bool HasMask
        {
            get { return hasMask; }
            // When this is true, MaskBrush and MaskContour are used and BackgroundMask is ignored.
            // When it is false, BackgroundMask is drawn if it is set and not default. Either mask
            // appears only when there are at least two segment rectangles.
            set { hasMask = value; }
        }

        /// <summary>
        /// Gets or sets the outline <see cref="GeoPen"/> which is used to draw the mask if it is existed.
        /// </summary>
        public GeoPen MaskContour
        {
            get { return maskContour; }
            set { maskContour = value; }
        }
        #endregion

        

        #region Protected Members
        /// <summary>
        /// Measures the ground distance across the full canvas width, then rebuilds the value
        /// tables of the active unit family from it. It also sets needToRefresh and
        /// isMeaningfulScale, which decide whether Refresh draws anything.
        /// </summary>
        internal void UpdateScale(GeoCanvas canvas, GeographyUnit mapUnit)
        {
            double canvasWidthDistance = 0;
            double edgeXDifference=0;
            PointShape rightEdgePoint=new PointShape();
            PointShape leftEdgePoint=new PointShape();

            // Stored for Refresh, the mask methods and GetRectangleShapeCollection, which all
            // position their drawing relative to this point.
            this.screenLocation = GetDrawingLocation(canvas, width, height);
            ScreenPointF lowerRightScreenPoint = new ScreenPointF(canvas.Width, canvas.Height);

            RectangleShape canvasWorldExtent = canvas.CurrentWorldExtent;
			
			float actualCanvasPixelWidth=canvas.Width;
			float actualCanvasPixelHeight=canvas.Height;

            // The left edge of the canvas (pixel x = 0) and its right edge (pixel x = canvas.Width).
            leftEdgePoint = ExtentHelper.ToWorldCoordinate(canvasWorldExtent, 0, (canvas.Height) / 2, actualCanvasPixelWidth, actualCanvasPixelHeight);
            rightEdgePoint = ExtentHelper.ToWorldCoordinate(canvasWorldExtent, (lowerRightScreenPoint.X), (canvas.Height) / 2, actualCanvasPixelWidth, actualCanvasPixelHeight);

            // Kilometer is kept only for decimal-degree maps. Other maps switch to the map's own
            // unit, which is also passed to the value tables so that they read canvasWidthDistance
            // in that unit.
            DistanceUnit distanceUnit = DistanceUnit.Kilometer;
            if (mapUnit == GeographyUnit.DecimalDegree)
            {
                // An edge outside the valid latitude or longitude range leaves the tables as they
                // were and clears both flags, so Refresh draws nothing. A view whose left edge
                // lies at longitude -200, for example, returns here.
                if (leftEdgePoint.Y >= 90 || leftEdgePoint.Y <= -90 || leftEdgePoint.X > 180 || leftEdgePoint.X < -180 || rightEdgePoint.X > 180)
                {
                    needToRefresh = false;
                    isMeaningfulScale = false;
                    return;
                }
                edgeXDifference = rightEdgePoint.X - leftEdgePoint.X;

                // A span of 180 degrees or more, such as left -100 and right 90 (span 190), also
                // marks the scale as meaningless. The tables below are still rebuilt, with a
                // distance of zero.
                if (leftEdgePoint.Y < 90 && leftEdgePoint.Y > -90 && edgeXDifference < 180)
                {
                    // The distance between the two mid-height edge points, in kilometers.
                    canvasWidthDistance = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(leftEdgePoint.X, leftEdgePoint.Y, rightEdgePoint.X, rightEdgePoint.Y, distanceUnit);
                    isMeaningfulScale = true;
                }
                else
                {
                    isMeaningfulScale = false;
                }
            }
            else
            {
                distanceUnit = ConvertGeographyUnitToDistanceUnit(mapUnit);
                isMeaningfulScale = true;

                // Without a projection, the world X span is taken directly as the distance in map
                // units. A meter map whose extent spans 5000 units across gives a
                // canvasWidthDistance of 5000.
                if (projectionToDecimalDegrees == null)
                {
                    canvasWidthDistance = rightEdgePoint.X - leftEdgePoint.X;
                }
                else
                {
                    // The projection is opened only for these two conversions and closed again.
                    // Both edges are converted to decimal degrees and measured there, in the map's
                    // own unit.
                    projectionToDecimalDegrees.Open();
                    PointShape shape1 = projectionToDecimalDegrees.ConvertToExternalProjection(rightEdgePoint) as PointShape;
                    PointShape shape2 = projectionToDecimalDegrees.ConvertToExternalProjection(leftEdgePoint) as PointShape;
                    projectionToDecimalDegrees.Close();
                    canvasWidthDistance = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(shape2.X, shape2.Y, shape1.X, shape1.Y, distanceUnit);
                }
            }

            // Only the two tables of the active family are rebuilt, from the canvas pixel width,
            // the distance and its unit. The NauticalMile family shares the meters table with
            // Metric.
            switch (unitFamily)
            {
                case UnitSystem.Imperial:
                feetValues = new FeetValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                milesValues = new MilesValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                break;
                case UnitSystem.Metric:
                metersValues = new MetersValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                kilometersValues = new KiloMetersValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                break;
                case UnitSystem.NauticalMile:
                metersValues = new MetersValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                nauticalMilesValues = new NauticalMilesValues((int)canvas.Width, canvasWidthDistance, distanceUnit);
                break;
            }

            // This reads only the smaller-unit table of the active family, so tables left from
            // another family do not affect drawing. When the 10-unit step is wider than 350
            // pixels, the bar is not drawn at all.
            if ((unitFamily != UnitSystem.Metric && unitFamily != UnitSystem.NauticalMile && feetValues.V10 > 350) || (unitFamily != UnitSystem.Imperial && metersValues.V10 > 350))
            {
                needToRefresh = false;
            }
            else
            {
                needToRefresh = true;
            }
        }

        /// <summary>
        /// Draws the scale bar onto the canvas from the state that UpdateScale left. It picks the
        /// tick table, builds the segment rectangles, draws an optional mask, fills the segments,
        /// then draws the zero mark, ticks, numbers, outline lines and unit label. Nothing is drawn
        /// when needToRefresh or isMeaningfulScale is false.
        /// </summary>
        private void Refresh(GeoCanvas canvas)
        {
            Dictionary<double, double> unitHashtable = null;
            string displayUnit = string.Empty;
            // The result is rounded, so the default size 7 gives 7 / 5 = 1.4, which becomes 1.
            // This extra offset pushes the bar and ticks further down as the font grows.
            fontRatio = Convert.ToInt32(font.Size / fontMargin, CultureInfo.InvariantCulture);
            if (needToRefresh)
            {
                if (isMeaningfulScale)
                {
                    // Only X is read from this point: the bar and every tick are placed leftStart
                    // (10) pixels right of screenLocation.
                    ScreenPointF start = new ScreenPointF(leftStart + screenLocation.X, yPosition + screenLocation.Y);

                    // margin extends the mask past the last tick so that the mask also reaches
                    // under the unit label; its size depends on the unit chosen.
                    int margin = 0;
                    switch (unitFamily)
                    {
                        case UnitSystem.Imperial:
                            Dictionary<double, double> feetPoints = GetFeetPoints();
                            // The coarser unit wins only when its largest tick offset is strictly
                            // greater. On a tie, or when both tables are empty and each maximum is
                            // 0, the finer unit is used; for example, a feet maximum of 300
                            // against a miles maximum of 320 selects miles.
                            double maxFeetKey = GetMaxValue(feetPoints);
                            Dictionary<double, double> milesPoints = GetMilesPoints();
                            double MaxmilesKey = GetMaxValue(milesPoints);
                            if (MaxmilesKey > maxFeetKey)
                            {
                                unitHashtable = milesPoints;
                                displayUnit = displayUnitString["Mile"];
                            }
                            else
                            {
                                unitHashtable = feetPoints;
                                displayUnit = displayUnitString["Feet"];
                            }
                            margin = 29;
                            break;
                        case UnitSystem.Metric:
                            Dictionary<double, double> meterPoints = GetMetersPoints();
                            double maxMeterKey = GetMaxValue(meterPoints);
                            Dictionary<double, double> kilometerPoints = GetKiloMetersPoints();
                            double maxKiloMeterKey = GetMaxValue(kilometerPoints);
                            // Same rule as for feet and miles: kilometers are used only when their
                            // rightmost tick lies strictly further right than the meters'
                            // rightmost tick.
                            if (maxKiloMeterKey > maxMeterKey)
                            {
                                unitHashtable = kilometerPoints;
                                displayUnit = displayUnitString["Kilometer"];
                                margin = 22;
                            }
                            else
                            {
                                unitHashtable = meterPoints;
                                displayUnit = displayUnitString["Meter"];
                                // yString + 2 gives 37 pixels, more than the 22 or 29 used by the
                                // other units.
                                margin = yString + 2;
                            }
                            break;
                        case UnitSystem.NauticalMile:
                            Dictionary<double, double> metersPoints = GetMetersPoints();
                            double maxMeterKey2 = GetMaxValue(metersPoints);
                            Dictionary<double, double> nauticalMilesPoints = GetNauticalMilesPoints();
                            double MaxKiloMeterKey = GetMaxValue(nauticalMilesPoints);
                            // Same strictly-greater rule, comparing the nautical-mile table
                            // against the shared meters table.
                            if (MaxKiloMeterKey > maxMeterKey2)
                            {
                                unitHashtable = nauticalMilesPoints;
                                displayUnit = displayUnitString["NauticalMile"];
                            }
                            else
                            {
                                unitHashtable = metersPoints;
                                displayUnit = displayUnitString["Meter"];
                            }
                            margin = 29;
                            break;
                    }
                    // An empty table yields an empty collection, and a table with n ticks yields n
                    // + 1 rectangles.
                    Collection<RectangleShape> rectCollection = GetRectangleShapeCollection(unitHashtable);
              
                    // More than one rectangle means at least one tick exists, which lets the mask
                    // methods read a real last rectangle.
                    if (rectCollection.Count > 1)
                    {
                        if (this.hasMask)
                        {
                            // The label width is measured so that the mask can extend half of it
                            // beyond the margin.
                            DrawingRectangleF mask = canvas.MeasureText(displayUnit,font);
                            DrawMask(canvas, mask.Width, margin, rectCollection);
                        }
                        else if (BackgroundMask != null && !(BackgroundMask.IsDefault))
                        {
                            DrawingRectangleF mask = canvas.MeasureText(displayUnit, font);
                            DrawBackgroundMask(canvas, mask.Width, margin, rectCollection);
                        }
                    }
					
                    // One thin black pen outlines every segment, tick and edge line, whatever
                    // brushes are set.
                    GeoPen pen0 = new GeoPen(GeoColor.StandardColors.Black, 1);
                    if (rectCollection.Count > 0)
                    {
                        for (int i = 0; i < rectCollection.Count; i++)
                        {
                            RectangleShape rect = rectCollection[i];
                            ScreenPointF[] points0 = new[]{new ScreenPointF(Convert.ToSingle(rect.UpperLeftPoint.X, CultureInfo.InvariantCulture),
                            Convert.ToSingle(rect.UpperLeftPoint.Y, CultureInfo.InvariantCulture)),new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X, System.Globalization.CultureInfo.InvariantCulture),
                            Convert.ToSingle(rect.UpperRightPoint.Y, System.Globalization.CultureInfo.InvariantCulture)), new ScreenPointF(Convert.ToSingle(rect.LowerRightPoint.X, System.Globalization.CultureInfo.InvariantCulture),
                            Convert.ToSingle(rect.LowerRightPoint.Y, System.Globalization.CultureInfo.InvariantCulture)),new ScreenPointF(Convert.ToSingle(rect.LowerLeftPoint.X, System.Globalization.CultureInfo.InvariantCulture),
                            Convert.ToSingle(rect.LowerLeftPoint.Y, CultureInfo.InvariantCulture))};
                            // Every rectangle, including the first one and the inner one, is
                            // filled with the main brush first.
                            canvas.DrawArea(new Collection<ScreenPointF[]>() { points0 }, pen0, barBrush, DrawingLevel.LevelOne);

                            if (alternateBarBrush != null)
                            {
                                float rectWidth = Convert.ToSingle(rect.UpperRightPoint.X - rect.UpperLeftPoint.X, CultureInfo.InvariantCulture);
                                // With the rectangles 10..30, 20..30, 50..70 and 90..130, index 0
                                // gets no overlay. Index 1 fills 30..50, twice its width of 10,
                                // ending at the first tick. Each later rectangle fills a strip of
                                // its own width to its right, such as 70..90, so every tick
                                // interval shows two halves.
                                if (i == 0)
                                {
                                    //"|||"
                                }
                                else if (i == 1)
                                {
                                    //"-|-|-|-"
                                    ScreenPointF[] points = new[]{new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.UpperRightPoint.Y, CultureInfo.InvariantCulture)), new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X + 2 * rectWidth, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.UpperRightPoint.Y, CultureInfo.InvariantCulture)), new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X + 2 * rectWidth, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.LowerRightPoint.Y, CultureInfo.InvariantCulture)),new ScreenPointF(Convert.ToSingle(rect.LowerRightPoint.X, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.LowerRightPoint.Y, CultureInfo.InvariantCulture))};
                                    canvas.DrawArea(new Collection<ScreenPointF[]>() { points }, pen0, alternateBarBrush, DrawingLevel.LevelOne);
                                }
                                else
                                {
                                    //"|-|-|"
                                    ScreenPointF[] points = new[]{new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.UpperRightPoint.Y, CultureInfo.InvariantCulture)), new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X + rectWidth, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.UpperRightPoint.Y, CultureInfo.InvariantCulture)), new ScreenPointF(Convert.ToSingle(rect.UpperRightPoint.X + rectWidth, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.LowerRightPoint.Y, CultureInfo.InvariantCulture)),new ScreenPointF(Convert.ToSingle(rect.LowerRightPoint.X, CultureInfo.InvariantCulture),
                                    Convert.ToSingle(rect.LowerRightPoint.Y, CultureInfo.InvariantCulture))};
                                    canvas.DrawArea(new Collection<ScreenPointF[]>() { points }, pen0, alternateBarBrush, DrawingLevel.LevelOne);
                                }

                            }
                        }
                    }
						
					// Draws the zero mark at the bar start, from the bar top line up to the tick
					// tops, which are yDent (4) pixels higher.
					canvas.DrawLine(new[]{new ScreenPointF(start.X, screenLocation.Y + font.Size + fontMargin + yDent + fontRatio), new ScreenPointF(start.X, screenLocation.Y + font.Size + fontMargin + fontRatio)}, pen0, DrawingLevel.LevelOne);
					

                    // The "0" label sits font.Size below the box top, the same height as every
                    // tick number.
                    canvas.DrawText("0", font, new GeoSolidBrush(textColor), new ScreenPointF(start.X, screenLocation.Y + font.Size), DrawingLevel.LevelOne);

                    // All three arrays are filled at index j, which advances once per dictionary
                    // entry.
                    var downPoints = new ScreenPointF[unitHashtable.Count];
                    var upPoints = new ScreenPointF[unitHashtable.Count];
                    float[] pixValues = new float[unitHashtable.Count];

                    int j = 0;
                    foreach (KeyValuePair<double, double> pair in unitHashtable)
                    {
                        // Each tick runs from the bar bottom up to the tick top. With the defaults
                        // and screenLocation.Y = 0, that is from y 25 up to y 13, while the bar
                        // itself occupies y 17 to 25.
                        downPoints[j] = new ScreenPointF(
                            Convert.ToSingle(Convert.ToDouble(pair.Key, CultureInfo.InvariantCulture) + start.X, CultureInfo.InvariantCulture), screenLocation.Y + font.Size + fontMargin + yDent + fontRatio + thickness);
                        upPoints[j] = new ScreenPointF(
                            Convert.ToSingle(Convert.ToDouble(pair.Key, CultureInfo.InvariantCulture) + start.X, CultureInfo.InvariantCulture), screenLocation.Y + font.Size + fontMargin + fontRatio);
                        pixValues[j] = downPoints[j].X;
                        canvas.DrawLine(new[]{new ScreenPointF(downPoints[j].X, downPoints[j].Y), new ScreenPointF(upPoints[j].X, upPoints[j].Y)}, pen0, DrawingLevel.LevelOne);
                        string value = null;
                        // double.ToString rejects the integer-only "D" and "X" formats with a
                        // FormatException, so those formats are applied to the value cast to int,
                        // which truncates: 0.5 with "d" prints "0".
                        if (numberFormat.Equals("d", StringComparison.OrdinalIgnoreCase) || numberFormat.Equals("x", StringComparison.OrdinalIgnoreCase))
                        {
                            value = ((int)pair.Value).ToString(numberFormat, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            value = pair.Value.ToString(numberFormat, CultureInfo.InvariantCulture);
                        }
                        // A format that yields an empty string skips the number but still leaves
                        // the tick line drawn.
                        if (!string.IsNullOrEmpty(value))
                        {
                            canvas.DrawText(value, font, new GeoSolidBrush(textColor),
                                        new ScreenPointF(Convert.ToSingle(upPoints[j].X, CultureInfo.InvariantCulture), screenLocation.Y + font.Size), DrawingLevel.LevelOne);
                        }
                        j++;
                    }
                    // Sorting makes the last element the rightmost tick, whatever order the
                    // dictionary enumerates in after RemoveGap's removals.
                    Array.Sort<float>(pixValues);
                    // j is zero only for an empty table; the outline lines and the unit label are
                    // then skipped.
                    if (j > 0)
                    {
                        // The top and bottom outline lines run from the bar start to the rightmost
                        // tick, framing all the segments.
                        canvas.DrawLine(new[]{new ScreenPointF(start.X, screenLocation.Y + font.Size + fontMargin + yDent + fontRatio), new ScreenPointF(pixValues[unitHashtable.Count - 1], screenLocation.Y + font.Size + fontMargin + yDent + fontRatio)}, pen0, DrawingLevel.LevelOne);
                        canvas.DrawLine(new[]{new ScreenPointF(start.X, screenLocation.Y + font.Size + fontMargin + yDent + fontRatio + thickness),new ScreenPointF(pixValues[unitHashtable.Count - 1], 
                            screenLocation.Y + font.Size + fontMargin + yDent + fontRatio + thickness)}, pen0, DrawingLevel.LevelOne);
                        // The unit label is placed 18 pixels right of the rightmost tick, at half
                        // the bar thickness below its top. Integer division makes an 8-pixel bar
                        // give 4.
                        canvas.DrawText(displayUnit, font, new GeoSolidBrush(textColor),
                                                new ScreenPointF(pixValues[unitHashtable.Count - 1] + 18, screenLocation.Y + font.Size + fontMargin + yDent + fontRatio + thickness / 2), DrawingLevel.LevelOne);
                    }
                }
            }
        }
        /// <summary>
        /// Fills a rectangle behind the bar with MaskBrush and MaskContour. It runs from
        /// screenLocation to a right edge that lies past the last tick by margin plus half the
        /// label width. Its height covers the text line, the bar and a further fontMargin: with the
        /// defaults, 7 + 5 + 4 + 1 + 8 + 5 = 30 pixels.
        /// </summary>
        private void DrawMask(GeoCanvas canvas, float textWidth, int margin, Collection<RectangleShape> rectCollection)
        {
            int index = 0;
            int offset = 0;
            int xPos = 0;
            if (rectCollection.Count >= 2)
            {
                index = rectCollection.Count - 1;
                xPos = Convert.ToInt32(rectCollection[index].UpperLeftPoint.X, CultureInfo.InvariantCulture);
                // With only two rectangles, the last one is the inner start rectangle, so three of
                // its widths reach the first tick. Otherwise the last one is the left half of the
                // final tick interval, so two widths reach the last tick, up to rounding. For
                // 90..130, xPos 90 plus 2 × 40 gives 170; for 20..30, 20 + 3 × 10 gives 50.
                offset = rectCollection.Count == 2 ? Convert.ToInt32(rectCollection[index].Width * 3, CultureInfo.InvariantCulture) : Convert.ToInt32(rectCollection[index].Width * 2, CultureInfo.InvariantCulture);
            }
            // Subtracting screenLocation.X turns the absolute right edge into a width measured
            // from the mask's left edge; this local width shadows the field of the same name.
            int width = Convert.ToInt32(xPos + offset + margin + textWidth / 2 - screenLocation.X);

            ScreenPointF[] points = new ScreenPointF[]
                   {
                       new ScreenPointF(screenLocation.X,screenLocation.Y),
                       new ScreenPointF(screenLocation.X+width,screenLocation.Y),
                       new ScreenPointF(screenLocation.X+width,screenLocation.Y+font.Size+fontMargin+yDent+fontRatio+thickness+fontMargin),
                       new ScreenPointF(screenLocation.X,screenLocation.Y+font.Size+fontMargin+yDent+fontRatio+thickness+fontMargin)
                   };
            canvas.DrawArea(new Collection<ScreenPointF[]> { points }, this.maskContour, this.maskBrush, DrawingLevel.LevelOne);
        }

        /// <summary>
        /// Computes the same rectangle as DrawMask but draws it with BackgroundMask's styling
        /// instead of MaskBrush and MaskContour.
        /// </summary>
        private void DrawBackgroundMask(GeoCanvas canvas, float textWidth, int margin, Collection<RectangleShape> rectCollection)
        {
            int index = 0;
            int offset = 0;
            int xPos = 0;
            if (rectCollection.Count >= 2)
            {
                index = rectCollection.Count - 1;
                xPos = Convert.ToInt32(rectCollection[index].UpperLeftPoint.X, CultureInfo.InvariantCulture);
                offset = rectCollection.Count == 2 ? Convert.ToInt32(rectCollection[index].Width * 3, CultureInfo.InvariantCulture) : Convert.ToInt32(rectCollection[index].Width * 2, CultureInfo.InvariantCulture);
            }
            int width = Convert.ToInt32(xPos + offset + margin + textWidth / 2 - screenLocation.X);

            ScreenPointF[] points = new ScreenPointF[]
                   {
                       new ScreenPointF(screenLocation.X,screenLocation.Y),
                       new ScreenPointF(screenLocation.X+width,screenLocation.Y),
                       new ScreenPointF(screenLocation.X+width,screenLocation.Y+font.Size+fontMargin+yDent+fontRatio+thickness+fontMargin),
                       new ScreenPointF(screenLocation.X,screenLocation.Y+font.Size+fontMargin+yDent+fontRatio+thickness+fontMargin)
                   };

            // The mask is drawn once at LevelOne with the outline pen, using the custom fill brush
            // when one is set and the solid fill brush otherwise.
            if (BackgroundMask.CustomAreaStyles.Count == 0) // Default Customized AreaStyles
            {
                canvas.DrawArea(new Collection<ScreenPointF[]> { points },
                    BackgroundMask.OutlinePen,
                    BackgroundMask.Advanced.FillCustomBrush != null ? BackgroundMask.Advanced.FillCustomBrush : BackgroundMask.FillSolidBrush,
                    DrawingLevel.LevelOne);
            }
            else // User defined some customized AreaStyles.
            {
                // Each custom style draws the same rectangle again in turn, at the style's own
                // drawing level, with the same choice between custom and solid brush.
                foreach (AreaStyle areaStyle in BackgroundMask.CustomAreaStyles)
                {
                    canvas.DrawArea(new Collection<ScreenPointF[]> { points },
                            areaStyle.OutlinePen,
                            areaStyle.Advanced.FillCustomBrush != null ? areaStyle.Advanced.FillCustomBrush : areaStyle.FillSolidBrush,
                            areaStyle.DrawingLevel);
                }
            }
        }

        /// <summary>
        /// Returns the largest key, which is the rightmost tick offset, or 0 for an empty table. An
        /// empty table therefore never wins the strictly-greater comparison in Refresh.
        /// </summary>
        private static double GetMaxValue(Dictionary<double, double> xUnitHashTable)
        {
            int i = 0;
            double maxKey = 0;
            foreach (var item in xUnitHashTable.Keys)
            {
                double key = (double)item;
                if (i == 0)
                {
                    maxKey = key;
                }
                else if (maxKey < key)
                {
                    maxKey = key;
                }
                i++;
            }
            return maxKey;
        }
        /// <summary>
        /// Builds the feet tick table. Each candidate from feetValues that lies strictly between 30
        /// and maxWidth becomes a key, used later as a pixel offset from the bar start. Each key
        /// maps to the matching label value in feet, in the listed order. RemoveGap then drops
        /// ticks that crowd the next kept one, and the miles, meters, kilometer and nautical-mile
        /// builders below follow the same scheme.
        /// </summary>
        private Dictionary<double, double> GetFeetPoints()
        {
            int i = 0;
            Dictionary<double, double> xUnitHashTable = new Dictionary<double, double>();
            // xValues records the kept offsets in insertion order for RemoveGap; only the first i
            // slots are filled.
            var xValues = new double[12];
            var xUnits = new double[12];
            xUnits[0] = 10;
            xUnits[1] = 20;
            xUnits[2] = 30;
            xUnits[3] = 40;
            xUnits[4] = 50;
            xUnits[5] = 100;
            xUnits[6] = 200;
            xUnits[7] = 300;
            xUnits[8] = 400;
            xUnits[9] = 500;
            xUnits[10] = 1000;
            xUnits[11] = 2000;
            // Offsets of 30 or less, and of maxWidth or more, are skipped. Dictionary.Add throws
            // ArgumentException if two candidates produce the same offset.
            if (feetValues.V10 > 30 && feetValues.V10 < maxWidth)
            {
                xValues[i] = feetValues.V10;
                xUnitHashTable.Add(xValues[i], xUnits[0]);
                i++;
            }
            if (feetValues.V20 > 30 && feetValues.V20 < maxWidth)
            {
                xValues[i] = feetValues.V20;
                xUnitHashTable.Add(xValues[i], xUnits[1]);
                i++;
            }
            if (feetValues.V30 > 30 && feetValues.V30 < maxWidth)
            {
                xValues[i] = feetValues.V30;
                xUnitHashTable.Add(xValues[i], xUnits[2]);
                i++;
            }
            if (feetValues.V40 > 30 && feetValues.V40 < maxWidth)
            {
                xValues[i] = feetValues.V40;
                xUnitHashTable.Add(xValues[i], xUnits[3]);
                i++;
            }
            if (feetValues.V50 > 30 && feetValues.V50 < maxWidth)
            {
                xValues[i] = feetValues.V50;
                xUnitHashTable.Add(xValues[i], xUnits[4]);
                i++;
            }
            if (feetValues.V100 > 30 && feetValues.V100 < maxWidth)
            {
                xValues[i] = feetValues.V100;
                xUnitHashTable.Add(xValues[i], xUnits[5]);
                i++;
            }
            if (feetValues.V200 > 30 && feetValues.V200 < maxWidth)
            {
                xValues[i] = feetValues.V200;
                xUnitHashTable.Add(xValues[i], xUnits[6]);
                i++;
            }
            if (feetValues.V300 > 30 && feetValues.V300 < maxWidth)
            {
                xValues[i] = feetValues.V300;
                xUnitHashTable.Add(xValues[i], xUnits[7]);
                i++;
            }
            if (feetValues.V400 > 30 && feetValues.V400 < maxWidth)
            {
                xValues[i] = feetValues.V400;
                xUnitHashTable.Add(xValues[i], xUnits[8]);
                i++;
            }
            if (feetValues.V500 > 30 && feetValues.V500 < maxWidth)
            {
                xValues[i] = feetValues.V500;
                xUnitHashTable.Add(xValues[i], xUnits[9]);
                i++;
            }
            if (feetValues.V1000 > 30 && feetValues.V1000 < maxWidth)
            {
                xValues[i] = feetValues.V1000;
                xUnitHashTable.Add(xValues[i], xUnits[10]);
                i++;
            }
            if (feetValues.V2000 > 30 && feetValues.V2000 < maxWidth)
            {
                xValues[i] = feetValues.V2000;
                xUnitHashTable.Add(xValues[i], xUnits[11]);
                i++;
            }
            // i equals the number of keys added, and RemoveGap pairs up exactly that many recorded
            // offsets.
            RemoveGap(i, xUnitHashTable, xValues);
            return xUnitHashTable;
        }

        /// <summary>
        /// Same scheme as the feet table, with labels from 0.1 to 1000 miles. Fractional labels
        /// such as 0.1 need a format with decimals, because "d" would truncate them to 0.
        /// </summary>
        private Dictionary<double, double> GetMilesPoints()
        {
            int i = 0;
            Dictionary<double, double> xUnitHashTable = new Dictionary<double, double>();
            var xValues = new double[21];
            var xUnits = new double[21];
            xUnits[0] = 0.1;
            xUnits[1] = 0.2;
            xUnits[2] = 0.3;
            xUnits[3] = 0.4;
            xUnits[4] = 0.5;
            xUnits[5] = 1;
            xUnits[6] = 2;
            xUnits[7] = 3;
            xUnits[8] = 4;
            xUnits[9] = 5;
            xUnits[10] = 10;
            xUnits[11] = 20;
            xUnits[12] = 30;
            xUnits[13] = 40;
            xUnits[14] = 50;
            xUnits[15] = 100;
            xUnits[16] = 200;
            xUnits[17] = 300;
            xUnits[18] = 400;
            xUnits[19] = 500;
            xUnits[20] = 1000;
            if (milesValues.V01 > 30 && milesValues.V01 < maxWidth)
            {
                xValues[i] = milesValues.V01;
                xUnitHashTable.Add(xValues[i], xUnits[0]);
                i++;
            }
            if (milesValues.V02 > 30 && milesValues.V02 < maxWidth)
            {
                xValues[i] = milesValues.V02;
                xUnitHashTable.Add(xValues[i], xUnits[1]);
                i++;
            }
            if (milesValues.V03 > 30 && milesValues.V03 < maxWidth)
            {
                xValues[i] = milesValues.V03;
                xUnitHashTable.Add(xValues[i], xUnits[2]);
                i++;
            }
            if (milesValues.V04 > 30 && milesValues.V04 < maxWidth)
            {
                xValues[i] = milesValues.V04;
                xUnitHashTable.Add(xValues[i], xUnits[3]);
                i++;
            }
            if (milesValues.V05 > 30 && milesValues.V05 < maxWidth)
            {
                xValues[i] = milesValues.V05;
                xUnitHashTable.Add(xValues[i], xUnits[4]);
                i++;
            }
            if (milesValues.V1 > 30 && milesValues.V1 < maxWidth)
            {
                xValues[i] = milesValues.V1;
                xUnitHashTable.Add(xValues[i], xUnits[5]);
                i++;
            }
            if (milesValues.V2 > 30 && milesValues.V2 < maxWidth)
            {
                xValues[i] = milesValues.V2;
                xUnitHashTable.Add(xValues[i], xUnits[6]);
                i++;
            }
            if (milesValues.V3 > 30 && milesValues.V3 < maxWidth)
            {
                xValues[i] = milesValues.V3;
                xUnitHashTable.Add(xValues[i], xUnits[7]);
                i++;
            }
            if (milesValues.V4 > 30 && milesValues.V4 < maxWidth)
            {
                xValues[i] = milesValues.V4;
                xUnitHashTable.Add(xValues[i], xUnits[8]);
                i++;
            }
            if (milesValues.V5 > 30 && milesValues.V5 < maxWidth)
            {
                xValues[i] = milesValues.V5;
                xUnitHashTable.Add(xValues[i], xUnits[9]);
                i++;
            }
            if (milesValues.V10 > 30 && milesValues.V10 < maxWidth)
            {
                xValues[i] = milesValues.V10;
                xUnitHashTable.Add(xValues[i], xUnits[10]);
                i++;
            }
            if (milesValues.V20 > 30 && milesValues.V20 < maxWidth)
            {
                xValues[i] = milesValues.V20;
                xUnitHashTable.Add(xValues[i], xUnits[11]);
                i++;
            }
            if (milesValues.V30 > 30 && milesValues.V30 < maxWidth)
            {
                xValues[i] = milesValues.V30;
                xUnitHashTable.Add(xValues[i], xUnits[12]);
                i++;
            }
            if (milesValues.V40 > 30 && milesValues.V40 < maxWidth)
            {
                xValues[i] = milesValues.V40;
                xUnitHashTable.Add(xValues[i], xUnits[13]);
                i++;
            }
            if (milesValues.V50 > 30 && milesValues.V50 < maxWidth)
            {
                xValues[i] = milesValues.V50;
                xUnitHashTable.Add(xValues[i], xUnits[14]);
                i++;
            }
            if (milesValues.V100 > 30 && milesValues.V100 < maxWidth)
            {
                xValues[i] = milesValues.V100;
                xUnitHashTable.Add(xValues[i], xUnits[15]);
                i++;
            }
            if (milesValues.V200 > 30 && milesValues.V200 < maxWidth)
            {
                xValues[i] = milesValues.V200;
                xUnitHashTable.Add(xValues[i], xUnits[16]);
                i++;
            }
            if (milesValues.V300 > 30 && milesValues.V300 < maxWidth)
            {
                xValues[i] = milesValues.V300;
                xUnitHashTable.Add(xValues[i], xUnits[17]);
                i++;
            }
            if (milesValues.V400 > 30 && milesValues.V400 < maxWidth)
            {
                xValues[i] = milesValues.V400;
                xUnitHashTable.Add(xValues[i], xUnits[18]);
                i++;
            }
            if (milesValues.V500 > 30 && milesValues.V500 < maxWidth)
            {
                xValues[i] = milesValues.V500;
                xUnitHashTable.Add(xValues[i], xUnits[19]);
                i++;
            }
            if (milesValues.V1000 > 30 && milesValues.V1000 < maxWidth)
            {
                xValues[i] = milesValues.V1000;
                xUnitHashTable.Add(xValues[i], xUnits[20]);
                i++;
            }
            RemoveGap(i, xUnitHashTable, xValues);
            return xUnitHashTable;
        }
        /// <summary>
        /// Same scheme, with labels from 10 to 1000 meters. Both the Metric and the NauticalMile
        /// families use this table.
        /// </summary>
        private Dictionary<double, double> GetMetersPoints()
        {
            int i = 0;
            Dictionary<double, double> xUnitHashTable = new Dictionary<double, double>();
            var xValues = new double[11];
            var xUnits = new double[11];
            xUnits[0] = 10;
            xUnits[1] = 20;
            xUnits[2] = 30;
            xUnits[3] = 40;
            xUnits[4] = 50;
            xUnits[5] = 100;
            xUnits[6] = 200;
            xUnits[7] = 300;
            xUnits[8] = 400;
            xUnits[9] = 500;
            xUnits[10] = 1000;
            if (metersValues.V10 > 30 && metersValues.V10 < maxWidth)
            {
                xValues[i] = metersValues.V10;
                xUnitHashTable.Add(xValues[i], xUnits[0]);
                i++;
            }
            if (metersValues.V20 > 30 && metersValues.V20 < maxWidth)
            {
                xValues[i] = metersValues.V20;
                xUnitHashTable.Add(xValues[i], xUnits[1]);
                i++;
            }
            if (metersValues.V30 > 30 && metersValues.V30 < maxWidth)
            {
                xValues[i] = metersValues.V30;
                xUnitHashTable.Add(xValues[i], xUnits[2]);
                i++;
            }
            if (metersValues.V40 > 30 && metersValues.V40 < maxWidth)
            {
                xValues[i] = metersValues.V40;
                xUnitHashTable.Add(xValues[i], xUnits[3]);
                i++;
            }
            if (metersValues.V50 > 30 && metersValues.V50 < maxWidth)
            {
                xValues[i] = metersValues.V50;
                xUnitHashTable.Add(xValues[i], xUnits[4]);
                i++;
            }
            if (metersValues.V100 > 30 && metersValues.V100 < maxWidth)
            {
                xValues[i] = metersValues.V100;
                xUnitHashTable.Add(xValues[i], xUnits[5]);
                i++;
            }
            if (metersValues.V200 > 30 && metersValues.V200 < maxWidth)
            {
                xValues[i] = metersValues.V200;
                xUnitHashTable.Add(xValues[i], xUnits[6]);
                i++;
            }
            if (metersValues.V300 > 30 && metersValues.V300 < maxWidth)
            {
                xValues[i] = metersValues.V300;
                xUnitHashTable.Add(xValues[i], xUnits[7]);
                i++;
            }
            if (metersValues.V400 > 30 && metersValues.V400 < maxWidth)
            {
                xValues[i] = metersValues.V400;
                xUnitHashTable.Add(xValues[i], xUnits[8]);
                i++;
            }
            if (metersValues.V500 > 30 && metersValues.V500 < maxWidth)
            {
                xValues[i] = metersValues.V500;
                xUnitHashTable.Add(xValues[i], xUnits[9]);
                i++;
            }
            if (metersValues.V1000 > 30 && metersValues.V1000 < maxWidth)
            {
                xValues[i] = metersValues.V1000;
                xUnitHashTable.Add(xValues[i], xUnits[10]);
                i++;
            }
            RemoveGap(i, xUnitHashTable, xValues);
            return xUnitHashTable;
        }

        /// <summary>
        /// Same scheme, with labels from 1 to 4000 kilometers.
        /// </summary>
        private Dictionary<double, double> GetKiloMetersPoints()
        {
            int i = 0;
            Dictionary<double, double> xUnitHashTable = new Dictionary<double, double>();
            var xValues = new double[18];
            var xUnits = new double[18];
            xUnits[0] = 1;
            xUnits[1] = 2;
            xUnits[2] = 3;
            xUnits[3] = 4;
            xUnits[4] = 5;
            xUnits[5] = 10;
            xUnits[6] = 20;
            xUnits[7] = 30;
            xUnits[8] = 40;
            xUnits[9] = 50;
            // leftStart is 10, so this fills slot 10 with the 100 km label, which is read again
            // below for V100.
            xUnits[leftStart] = 100;
            xUnits[11] = 200;
            xUnits[12] = 300;
            xUnits[13] = 400;
            xUnits[14] = 500;
            xUnits[15] = 1000;
            xUnits[16] = 2000;
            xUnits[17] = 4000;
            if (kilometersValues.V1 > 30 && kilometersValues.V1 < maxWidth)
            {
                xValues[i] = kilometersValues.V1;
                xUnitHashTable.Add(xValues[i], xUnits[0]);
                i++;
            }
            if (kilometersValues.V2 > 30 && kilometersValues.V2 < maxWidth)
            {
                xValues[i] = kilometersValues.V2;
                xUnitHashTable.Add(xValues[i], xUnits[1]);
                i++;
            }
            if (kilometersValues.V3 > 30 && kilometersValues.V3 < maxWidth)
            {
                xValues[i] = kilometersValues.V3;
                xUnitHashTable.Add(xValues[i], xUnits[2]);
                i++;
            }
            if (kilometersValues.V4 > 30 && kilometersValues.V4 < maxWidth)
            {
                xValues[i] = kilometersValues.V4;
                xUnitHashTable.Add(xValues[i], xUnits[3]);
                i++;
            }
            if (kilometersValues.V5 > 30 && kilometersValues.V5 < maxWidth)
            {
                xValues[i] = kilometersValues.V5;
                xUnitHashTable.Add(xValues[i], xUnits[4]);
                i++;
            }
            if (kilometersValues.V10 > 30 && kilometersValues.V10 < maxWidth)
            {
                xValues[i] = kilometersValues.V10;
                xUnitHashTable.Add(xValues[i], xUnits[5]);
                i++;
            }
            if (kilometersValues.V20 > 30 && kilometersValues.V20 < maxWidth)
            {
                xValues[i] = kilometersValues.V20;
                xUnitHashTable.Add(xValues[i], xUnits[6]);
                i++;
            }
            if (kilometersValues.V30 > 30 && kilometersValues.V30 < maxWidth)
            {
                xValues[i] = kilometersValues.V30;
                xUnitHashTable.Add(xValues[i], xUnits[7]);
                i++;
            }
            if (kilometersValues.V40 > 30 && kilometersValues.V40 < maxWidth)
            {
                xValues[i] = kilometersValues.V40;
                xUnitHashTable.Add(xValues[i], xUnits[8]);
                i++;
            }
            if (kilometersValues.V50 > 30 && kilometersValues.V50 < maxWidth)
            {
                xValues[i] = kilometersValues.V50;
                xUnitHashTable.Add(xValues[i], xUnits[9]);
                i++;
            }
            if (kilometersValues.V100 > 30 && kilometersValues.V100 < maxWidth)
            {
                xValues[i] = kilometersValues.V100;
                xUnitHashTable.Add(xValues[i], xUnits[leftStart]);
                i++;
            }
            if (kilometersValues.V200 > 30 && kilometersValues.V200 < maxWidth)
            {
                xValues[i] = kilometersValues.V200;
                xUnitHashTable.Add(xValues[i], xUnits[11]);
                i++;
            }
            if (kilometersValues.V300 > 30 && kilometersValues.V300 < maxWidth)
            {
                xValues[i] = kilometersValues.V300;
                xUnitHashTable.Add(xValues[i], xUnits[12]);
                i++;
            }
            if (kilometersValues.V400 > 30 && kilometersValues.V400 < maxWidth)
            {
                xValues[i] = kilometersValues.V400;
                xUnitHashTable.Add(xValues[i], xUnits[13]);
                i++;
            }
            if (kilometersValues.V500 > 30 && kilometersValues.V500 < maxWidth)
            {
                xValues[i] = kilometersValues.V500;
                xUnitHashTable.Add(xValues[i], xUnits[14]);
                i++;
            }
            if (kilometersValues.V1000 > 30 && kilometersValues.V1000 < maxWidth)
            {
                xValues[i] = kilometersValues.V1000;
                xUnitHashTable.Add(xValues[i], xUnits[15]);
                i++;
            }
            if (kilometersValues.V2000 > 30 && kilometersValues.V2000 < maxWidth)
            {
                xValues[i] = kilometersValues.V2000;
                xUnitHashTable.Add(xValues[i], xUnits[16]);
                i++;
            }
            if (kilometersValues.V4000 > 30 && kilometersValues.V4000 < maxWidth)
            {
                xValues[i] = kilometersValues.V4000;
                xUnitHashTable.Add(xValues[i], xUnits[17]);
                i++;
            }
            RemoveGap(i, xUnitHashTable, xValues);
            return xUnitHashTable;
        }
        /// <summary>
        /// Same scheme as the miles table, with labels from 0.1 to 1000 nautical miles.
        /// </summary>
        private Dictionary<double, double> GetNauticalMilesPoints()
        {
            int i = 0;
            Dictionary<double, double> xUnitHashTable = new Dictionary<double, double>();
            var xValues = new double[21];
            var xUnits = new double[21];
            xUnits[0] = 0.1;
            xUnits[1] = 0.2;
            xUnits[2] = 0.3;
            xUnits[3] = 0.4;
            xUnits[4] = 0.5;
            xUnits[5] = 1;
            xUnits[6] = 2;
            xUnits[7] = 3;
            xUnits[8] = 4;
            xUnits[9] = 5;
            xUnits[10] = 10;
            xUnits[11] = 20;
            xUnits[12] = 30;
            xUnits[13] = 40;
            xUnits[14] = 50;
            xUnits[15] = 100;
            xUnits[16] = 200;
            xUnits[17] = 300;
            xUnits[18] = 400;
            xUnits[19] = 500;
            xUnits[20] = 1000;
            if (nauticalMilesValues.V01 > 30 && nauticalMilesValues.V01 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V01;
                xUnitHashTable.Add(xValues[i], xUnits[0]);
                i++;
            }
            if (nauticalMilesValues.V02 > 30 && nauticalMilesValues.V02 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V02;
                xUnitHashTable.Add(xValues[i], xUnits[1]);
                i++;
            }
            if (nauticalMilesValues.V03 > 30 && nauticalMilesValues.V03 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V03;
                xUnitHashTable.Add(xValues[i], xUnits[2]);
                i++;
            }
            if (nauticalMilesValues.V04 > 30 && nauticalMilesValues.V04 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V04;
                xUnitHashTable.Add(xValues[i], xUnits[3]);
                i++;
            }
            if (nauticalMilesValues.V05 > 30 && nauticalMilesValues.V05 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V05;
                xUnitHashTable.Add(xValues[i], xUnits[4]);
                i++;
            }
            if (nauticalMilesValues.V1 > 30 && nauticalMilesValues.V1 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V1;
                xUnitHashTable.Add(xValues[i], xUnits[5]);
                i++;
            }
            if (nauticalMilesValues.V2 > 30 && nauticalMilesValues.V2 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V2;
                xUnitHashTable.Add(xValues[i], xUnits[6]);
                i++;
            }
            if (nauticalMilesValues.V3 > 30 && nauticalMilesValues.V3 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V3;
                xUnitHashTable.Add(xValues[i], xUnits[7]);
                i++;
            }
            if (nauticalMilesValues.V4 > 30 && nauticalMilesValues.V4 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V4;
                xUnitHashTable.Add(xValues[i], xUnits[8]);
                i++;
            }
            if (nauticalMilesValues.V5 > 30 && nauticalMilesValues.V5 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V5;
                xUnitHashTable.Add(xValues[i], xUnits[9]);
                i++;
            }
            if (nauticalMilesValues.V10 > 30 && nauticalMilesValues.V10 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V10;
                xUnitHashTable.Add(xValues[i], xUnits[10]);
                i++;
            }
            if (nauticalMilesValues.V20 > 30 && nauticalMilesValues.V20 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V20;
                xUnitHashTable.Add(xValues[i], xUnits[11]);
                i++;
            }
            if (nauticalMilesValues.V30 > 30 && nauticalMilesValues.V30 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V30;
                xUnitHashTable.Add(xValues[i], xUnits[12]);
                i++;
            }
            if (nauticalMilesValues.V40 > 30 && nauticalMilesValues.V40 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V40;
                xUnitHashTable.Add(xValues[i], xUnits[13]);
                i++;
            }
            if (nauticalMilesValues.V50 > 30 && nauticalMilesValues.V50 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V50;
                xUnitHashTable.Add(xValues[i], xUnits[14]);
                i++;
            }
            if (nauticalMilesValues.V100 > 30 && nauticalMilesValues.V100 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V100;
                xUnitHashTable.Add(xValues[i], xUnits[15]);
                i++;
            }
            if (nauticalMilesValues.V200 > 30 && nauticalMilesValues.V200 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V200;
                xUnitHashTable.Add(xValues[i], xUnits[16]);
                i++;
            }
            if (nauticalMilesValues.V300 > 30 && nauticalMilesValues.V300 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V300;
                xUnitHashTable.Add(xValues[i], xUnits[17]);
                i++;
            }
            if (nauticalMilesValues.V400 > 30 && nauticalMilesValues.V400 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V400;
                xUnitHashTable.Add(xValues[i], xUnits[18]);
                i++;
            }
            if (nauticalMilesValues.V500 > 30 && nauticalMilesValues.V500 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V500;
                xUnitHashTable.Add(xValues[i], xUnits[19]);
                i++;
            }
            if (nauticalMilesValues.V1000 > 30 && nauticalMilesValues.V1000 < maxWidth)
            {
                xValues[i] = nauticalMilesValues.V1000;
                xUnitHashTable.Add(xValues[i], xUnits[20]);
                i++;
            }
            RemoveGap(i, xUnitHashTable, xValues);
            return xUnitHashTable;
        }

        /// <summary>
        /// Walks the first i kept offsets in insertion order and removes an offset whenever the
        /// next one lies less than incrementGap (35) pixels to its right, so the later tick of a
        /// crowded pair survives. Offsets 40, 60 and 100 leave 60 and 100. Each gap is measured
        /// against the next recorded offset even when that one is removed too, so 40, 60 and 80
        /// leave only 80.
        /// </summary>
        private static void RemoveGap(int i, Dictionary<double, double> xHashTable, double[] xValues)
        {
            // Sized to the table count, which equals i on entry because every kept candidate was
            // added once.
            var xGap = new double[xHashTable.Count];
            for (int j = 0; j < i - 1; j++)
            {
                xGap[j] = xValues[j + 1] - xValues[j];
                if (xGap[j] < incrementGap)
                {
                    xHashTable.Remove(xValues[j]);
                }
            }
        }

        /// <summary>
        /// Turns the tick offsets into the segment rectangles that Refresh fills. The list holds an
        /// outer start rectangle, an inner start rectangle, and one rectangle for the left half of
        /// each gap between adjacent ticks. All of them share the bar's top and bottom.
        /// </summary>
        private Collection<RectangleShape> GetRectangleShapeCollection(Dictionary<double, double> hashTable)
        {
            Collection<RectangleShape> rectColl = new Collection<RectangleShape>();
            if (hashTable.Count == 0)
            {
                return rectColl;
            }
            var pixValues = new int[hashTable.Count];
            int j = 0;
            foreach (var item in hashTable.Keys)
            {
                double pixValue = (double)item;
                // Keys become absolute screen X positions by adding the bar start, leftStart +
                // screenLocation.X; the conversion rounds to whole pixels.
                pixValues[j] = Convert.ToInt32(pixValue, CultureInfo.InvariantCulture) + leftStart + Convert.ToInt32(screenLocation.X);
                j++;
            }
            Array.Sort<int>(pixValues); 
            // Half the distance from the bar start to the first tick: with screenLocation.X 0 and
            // a first tick at 50, wid is (50 - 10) / 2 = 20.
            int wid = Convert.ToInt32((pixValues[0] - (leftStart + Convert.ToInt32(screenLocation.X, CultureInfo.InvariantCulture))) / 2, CultureInfo.InvariantCulture);
            // The first rectangle spans from the bar start to wid pixels right of it, 10..30 in
            // the example, and vertically from the bar top line to thickness below it.
            RectangleShape rect = new RectangleShape(leftStart + Convert.ToInt32(screenLocation.X, CultureInfo.InvariantCulture),
                Convert.ToInt32(screenLocation.Y + font.Size + fontMargin + yDent + fontRatio, CultureInfo.InvariantCulture) + thickness,
                leftStart + Convert.ToInt32(screenLocation.X, CultureInfo.InvariantCulture) + Convert.ToInt32(wid, CultureInfo.InvariantCulture),
                Convert.ToInt32(screenLocation.Y + font.Size + fontMargin + yDent + fontRatio, CultureInfo.InvariantCulture));

            rectColl.Add(rect);
            // The deep clone keeps the inner rectangle's points apart from rect, which is cloned
            // again below. Its left edge moves to the bar start plus wid / 2, giving 20..30.
            RectangleShape initialRect = (RectangleShape)rect.CloneDeep();
            initialRect.UpperLeftPoint.X = Convert.ToInt32(leftStart + wid / 2, CultureInfo.InvariantCulture) + Convert.ToInt32(screenLocation.X, CultureInfo.InvariantCulture);
            rectColl.Add(initialRect);

            // Each pair of adjacent ticks adds a rectangle covering the left half of their
            // interval. Ticks 50, 90 and 170 give 50..70 and 90..130, four rectangles in all; the
            // last tick adds none of its own.
            for (int i = 0; i < hashTable.Count - 1; i++)
            {
                RectangleShape totalRect = (RectangleShape)rect.CloneDeep();
                totalRect.UpperLeftPoint.X = pixValues[i];
                totalRect.LowerRightPoint.X = pixValues[i] + Convert.ToInt32((pixValues[i + 1] - pixValues[i]) / 2, CultureInfo.InvariantCulture);
                rectColl.Add(totalRect);
            }
            return rectColl;
        }  
        
        /// <summary>
        /// Draws  the adornment layer.
        /// </summary>
        /// <param name="canvas">The <see cref="GeoCanvas"/> instance that represents the canvas on which the layer is to be drawn.</param>
        /// <param name="labelsInAllLayers"></param>
        /// <exception cref="ArgumentNullException">The <paramref name="canvas"/> parameter cannot be null.</exception>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            // UpdateScale must run first, because it sets screenLocation, the value tables and the
            // two flags that Refresh reads.
            UpdateScale(canvas, canvas.MapUnit);

            GeoImage sourceImage = new GeoImage((int)canvas.Width, (int)canvas.Height);
            GdiPlusGeoCanvas sourceCanvas = new GdiPlusGeoCanvas();
            sourceCanvas.BeginDrawing(sourceImage, canvas.CurrentWorldExtent, canvas.MapUnit);
            // Refresh draws directly on the canvas passed to DrawCore, using the state UpdateScale
            // just set.
            Refresh(canvas);
            sourceCanvas.EndDrawing();
            canvas.DrawScreenImageWithoutScaling(sourceImage, canvas.Width / 2, canvas.Height / 2, DrawingLevel.LevelOne, 0, 0, 0);
            base.DrawCore(canvas, labelsInAllLayers);
        }
        /// <summary>
        /// Maps a projected map unit to the distance unit used for the tables. Feet and Meter pass
        /// through; DecimalDegree and any other value throw ArgumentException after the validator.
        /// UpdateScale calls it only outside its decimal-degree branch.
        /// </summary>
        private static DistanceUnit ConvertGeographyUnitToDistanceUnit(GeographyUnit unit)
        {
            Validators.CheckGeographyUnitIsValid(unit, "unit");

            switch (unit)
            {
                case GeographyUnit.Feet:
                    return DistanceUnit.Feet;

                case GeographyUnit.Meter:
                    return DistanceUnit.Meter;

                case GeographyUnit.DecimalDegree:
                default:
                    throw new ArgumentException(ExceptionDescription.InputGeometryTypeIsNotValid, "unit");
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Initial height of the drawing box passed to GetDrawingLocation.
        /// </summary>
        private const int barScaleHeight = 32;
        private const int barScaleWidth = 400;
        /// <summary>
        /// Vertical gap between the text line and the tick tops. It is also the divisor for
        /// fontRatio and the extra padding at the bottom of the mask.
        /// </summary>
        private const int fontMargin = 5;
        private const int fontSize = 9;
        /// <summary>
        /// Minimum pixel spacing between neighbouring ticks kept by RemoveGap.
        /// </summary>
        private const int incrementGap = 35;
        /// <summary>
        /// Pixels between screenLocation.X and the zero mark of the bar.
        /// </summary>
        private const int leftStart = 10;
        private const int lowerX = 30;
        /// <summary>
        /// How far the tick tops rise above the bar top line.
        /// </summary>
        private const int yDent = 4;
        private const int yPosition = 25;
        /// <summary>
        /// Plus 2, this gives the mask margin when the meters label is shown.
        /// </summary>
        private const int yString = 35;
        [Obfuscation(Exclude = true)]
        private GeoBrush barBrush;
        [Obfuscation(Exclude = true)]
        private GeoBrush alternateBarBrush;
        [Obfuscation(Exclude = true)]
        private Dictionary<string, string> displayUnitString;
        [Obfuscation(Exclude = true)]
        private FeetValues feetValues;
        [Obfuscation(Exclude = true)]
        private GeoFont font;
        /// <summary>
        /// Recomputed at the start of each Refresh and read by the mask and rectangle methods that
        /// Refresh calls.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int fontRatio;
        [Obfuscation(Exclude = true)]
        private bool hasMask;
        [Obfuscation(Exclude = true)]
        private int height;
        [Obfuscation(Exclude = true)]
        private KiloMetersValues kilometersValues;
        [Obfuscation(Exclude = true)]
        private UnitSystem unitFamily;

        [Obfuscation(Exclude = true)]
        private GeoBrush maskBrush;
        [Obfuscation(Exclude = true)]
        private GeoPen maskContour;
        [Obfuscation(Exclude = true)]
        private int maxWidth;
        /// <summary>
        /// Set by UpdateScale, and false for decimal-degree views that are out of range or span 180
        /// degrees or more; Refresh then draws nothing.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private bool isMeaningfulScale;
        [Obfuscation(Exclude = true)]
        private MetersValues metersValues;
        [Obfuscation(Exclude = true)]
        private MilesValues milesValues;
        [Obfuscation(Exclude = true)]
        private NauticalMilesValues nauticalMilesValues;
        [Obfuscation(Exclude = true)]
        private string numberFormat;
        /// <summary>
        /// Set by UpdateScale. It is false when UpdateScale returns early, or when the V10 value of
        /// the active family's smaller-unit table exceeds 350.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private bool needToRefresh;
        /// <summary>
        /// Top-left corner of the scale bar box on screen, refreshed by every UpdateScale call.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private ScreenPointF screenLocation;
        [Obfuscation(Exclude = true)]
        private GeoColor textColor;
        [Obfuscation(Exclude = true)]
        private int thickness;
        /// <summary>
        /// Box width passed to GetDrawingLocation.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int width;
        /// <summary>
        /// Null until a supported projection is assigned; when set, UpdateScale measures projected
        /// maps in decimal degrees.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Projection projectionToDecimalDegrees;
        #endregion
    }
}
