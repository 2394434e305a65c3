/*
 * Builds the line styles used to draw map features and holds two small value types. Each
 * LineStyles property getter builds a new LineStyle on every read, so changing a returned style
 * never affects another caller. Most getters call one of the CreateSimpleLineStyle overloads, and
 * every overload passes its values to the ten-argument version, which builds three GeoPens
 * (center, inner, outer). Railway1 to Railway3 instead go through CreateRailWayStyle, which puts a
 * two-value dash pattern on the center pen. FeetValues computes twelve width ratios for fixed foot
 * distances once, in its constructor, and HeatPoint pairs integer coordinates with a byte value.
 */
using Microsoft.SqlServer.Types;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Permissions;
using System.Xml.Linq;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Static catalogue of named styles. A numeric suffix marks a variant of the same feature with
    /// different widths or colors, and within the road, highway, interstate and railway groups the
    /// widths shrink as the number rises.
    /// </summary>
    [Serializable]
    public static class LineStyles
    {
        public static LineStyle LocalRoad1
        {
            get
            {
                // Uses the inner/outer overload, so the center pen is transparent. A white 9.2
                // inner pen over a dark gray 12.2 outer pen leaves (12.2 - 9.2) / 2 = 1.5 units of
                // casing on each side.
                return CreateSimpleLineStyle(GeoColor.StandardColors.White, 9.2F, GeoColor.StandardColors.DarkGray, 12.2F, true);
            }
        }

        public static LineStyle LocalRoad2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.White, 8F, GeoColor.StandardColors.DarkGray, 10F, true);
            }
        }

        public static LineStyle LocalRoad3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.White, 3F, GeoColor.StandardColors.DarkGray, 5F, true);
            }
        }

        public static LineStyle LocalRoad4
        {
            get
            {
                // Uses the center-only overload, so the inner and outer pens are transparent
                // width-1 placeholders and only a thin 1-unit dark gray line shows.
                return CreateSimpleLineStyle(GeoColor.StandardColors.DarkGray, 1F, false);
            }
        }

        public static LineStyle SecondaryRoad1
        {
            get
            {
                // Casing here is (9.2 - 8.2) / 2 = 0.5 units per side, and roundCap is false, so
                // the pen caps are left at GeoPen's default.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 228, 193, 73), 8.2F, GeoColor.FromArgb(255, 196, 98, 0), 9.2F, false);
            }
        }

        public static LineStyle SecondaryRoad2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 228, 193, 73), 3.2F, GeoColor.FromArgb(255, 196, 98, 0), 4.2F, false);
            }
        }

        public static LineStyle MajorRoad1
        {
            get
            {
                // Same widths as LocalRoad1 but with a pale yellow fill and a light gray casing,
                // so the two look alike except for color.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 185), 9.2F, GeoColor.StandardColors.LightGray, 12.2F, true);
            }
        }

        public static LineStyle MajorRoad2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 185), 8F, GeoColor.StandardColors.LightGray, 10F, true);
            }
        }

        public static LineStyle MajorRoad3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 185), 3F, GeoColor.StandardColors.LightGray, 5F, true);
            }
        }

        public static LineStyle MajorRoad4
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.LightGray, 1F, false);
            }
        }

        public static LineStyle MajorStreet1
        {
            get
            {
                // Centerline only, with no casing, unlike MajorStreet3 below.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 241, 245, 156), 9F, true);
            }
        }

        public static LineStyle MajorStreet2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 241, 245, 156), 7F, true);
            }
        }

        public static LineStyle MajorStreet3
        {
            get
            {
                // The only MajorStreet variant with a casing: a 5-unit fill inside a 7-unit dark
                // gray outline, 1 unit per side.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 241, 245, 156), 5F, GeoColor.StandardColors.DarkGray, 7F, true);
            }
        }

        public static LineStyle Highway1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 128), 10F, GeoColor.StandardColors.LightGray, 12F, true);
            }
        }

        public static LineStyle Highway2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 128), 8F, GeoColor.StandardColors.LightGray, 10F, true);
            }
        }

        public static LineStyle Highway3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 255, 255, 128), 3.2F, GeoColor.StandardColors.LightGray, 5.2F, true);
            }
        }

        public static LineStyle Highway4
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.LightGray, 1F, false);
            }
        }

        public static LineStyle Highway5
        {
            get
            {
                // Uses the seven-argument overload, so all three pens are visible: a 1-unit red
                // center line, an 8-unit muted red inner pen and a 10-unit red outer pen.
                return CreateSimpleLineStyle(GeoColor.StandardColors.Red, 1F, GeoColor.FromArgb(255, 207, 120, 120), 8F, GeoColor.StandardColors.Red, 10F, false);
            }
        }

        public static LineStyle Interstate1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 216, 171, 33), 9F, GeoColor.StandardColors.DarkGray, 12F, true);
            }
        }

        public static LineStyle Interstate2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 216, 171, 33), 8F, GeoColor.StandardColors.DarkGray, 10F, true);
            }
        }

        public static LineStyle Interstate3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 216, 171, 33), 3F, GeoColor.StandardColors.DarkGray, 5F, true);
            }
        }

        public static LineStyle Interstate4
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.DarkGray, 1F, false);
            }
        }

        public static LineStyle InternationalBorder1
        {
            get
            {
                // Goes through the overload that takes a dash style, so only the center pen is
                // dashed. The inner and outer pens stay transparent and solid.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 156, 155, 154), 1.75F, LineDashStyle.Dash, false);
            }
        }

        public static LineStyle InternationalBorder2
        {
            get
            {
                // The outer color has alpha 150 of 255, so the 4-unit green outer pen is partly
                // see-through around the 2-unit maroon inner pen.
                return CreateSimpleLineStyle(GeoColor.StandardColors.Maroon, 2F, GeoColor.FromArgb(150, 0, 128, 0), 4F, false);
            }
        }

        public static LineStyle Railway1
        {
            get
            {
                // CreateRailWayStyle reads only indexes 0 and 1 of this collection, so it needs at
                // least two entries, and any extra entries are ignored.
                Collection<float> dashPattern = new Collection<float>();
                dashPattern.Add(0.25F);
                dashPattern.Add(1F);
                // The arguments go in the order inner, outer, center. Here that gives a white
                // 2-unit inner pen, a dark gray 4-unit outer pen and a dark gray 6-unit dashed
                // center pen, which is wider than the outer pen.
                return CreateRailWayStyle(GeoColor.StandardColors.White, 2F, GeoColor.StandardColors.DarkGray, 4F, GeoColor.StandardColors.DarkGray, 6F, dashPattern);
            }
        }

        public static LineStyle Railway2
        {
            get
            {
                Collection<float> dashPattern = new Collection<float>();
                dashPattern.Add(0.25F);
                dashPattern.Add(1F);
                // Same pattern as Railway1, with every pen narrower: 1.8, 3.2 and 5.2.
                return CreateRailWayStyle(GeoColor.StandardColors.White, 1.8F, GeoColor.StandardColors.DarkGray, 3.2F, GeoColor.StandardColors.DarkGray, 5.2F, dashPattern);
            }
        }

        public static LineStyle Railway3
        {
            get
            {
                Collection<float> dashPattern = new Collection<float>();
                dashPattern.Add(0.25F);
                dashPattern.Add(1F);
                return CreateRailWayStyle(GeoColor.StandardColors.White, 1.2F, GeoColor.StandardColors.DarkGray, 2.2F, GeoColor.StandardColors.DarkGray, 3.2F, dashPattern);
            }
        }

        public static LineStyle Railway4
        {
            get
            {
                // Railway4 has no casing or dash pattern. It is a plain dashed 1-unit black line
                // built through the simple overload.
                return CreateSimpleLineStyle(GeoColor.StandardColors.Black, 1F, LineDashStyle.Dash, false);
            }
        }

        public static LineStyle StateBorder1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 156, 155, 154), 1F, LineDashStyle.Dash, false);
            }
        }

        public static LineStyle River1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 153, 179, 204), 2F, false);
            }
        }

        public static LineStyle River2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 153, 179, 204), 1F, false);
            }
        }

        public static LineStyle Canal1
        {
            get
            {
                // A black 4-unit outer pen behind a blue 2-unit inner pen, giving 1 unit of black
                // edge on each side.
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 169, 195, 221), 2F, GeoColor.StandardColors.Black, 4F, false);
            }
        }

        public static LineStyle ContestedBorder1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Red, 1F, false);
            }
        }

        public static LineStyle ContestedBorder2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Red, 1F, LineDashStyle.Dash, false);
            }
        }

        public static LineStyle DegreeLine1
        {
            get
            {
                // At 0.5 units this is the thinnest pen width in the catalogue.
                return CreateSimpleLineStyle(GeoColor.StandardColors.LightGray, 0.5F, false);
            }
        }

        public static LineStyle Equator1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Black, 1F, false);
            }
        }

        public static LineStyle RiverIntermittent1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.FromArgb(255, 169, 195, 221), 1F, LineDashStyle.Dash, false);
            }
        }

        public static LineStyle Pipeline1
        {
            get
            {
                // Pipeline1 to Pipeline3 and Utility1 to Utility3 use the same gray color and the
                // same widths of 4, 3 and 1, so they render identically.
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 4F, false);
            }
        }

        public static LineStyle Pipeline2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 3F, false);
            }
        }

        public static LineStyle Pipeline3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 1F, false);
            }
        }

        public static LineStyle Utility1
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 4F, false);
            }
        }

        public static LineStyle Utility2
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 3F, false);
            }
        }

        public static LineStyle Utility3
        {
            get
            {
                return CreateSimpleLineStyle(GeoColor.StandardColors.Gray, 1F, false);
            }
        }

        /// <summary>
        /// Center-only overload: the center pen is solid, and the inner and outer pens are
        /// transparent, solid and 1 unit wide.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, bool roundCap)
        {
            return CreateSimpleLineStyle(centerlineColor: centerlineColor, centerlineWidth: centerlineWidth, centerlineDashStyle: LineDashStyle.Solid, innerLineColor: GeoColor.StandardColors.Transparent, innerLineWidth: 1, innerLineDashStyle: LineDashStyle.Solid, outerLineColor: GeoColor.StandardColors.Transparent, outerLineWidth: 1, outerLineDashStyle: LineDashStyle.Solid, roundCap: roundCap);
        }

        /// <summary>
        /// Like the previous overload, but the caller chooses the center pen's dash style.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, LineDashStyle centerlineDashStyle, bool roundCap)
        {
            return CreateSimpleLineStyle(centerlineColor: centerlineColor, centerlineWidth: centerlineWidth, centerlineDashStyle: centerlineDashStyle, innerLineColor: GeoColor.StandardColors.Transparent, innerLineWidth: 1, innerLineDashStyle: LineDashStyle.Solid, outerLineColor: GeoColor.StandardColors.Transparent, outerLineWidth: 1, outerLineDashStyle: LineDashStyle.Solid, roundCap: roundCap);
        }

        /// <summary>
        /// Casing overload: the caller sets the inner and outer pens (both solid), and the center
        /// pen is a transparent 1-unit placeholder.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor innerLineColor, float innerLineWidth, GeoColor outerLineColor, float outerLineWidth, bool roundCap)
        {
            return CreateSimpleLineStyle(centerlineColor: GeoColor.StandardColors.Transparent, centerlineWidth: 1, centerlineDashStyle: LineDashStyle.Solid, innerLineColor: innerLineColor, innerLineWidth: innerLineWidth, innerLineDashStyle: LineDashStyle.Solid, outerLineColor: outerLineColor, outerLineWidth: outerLineWidth, outerLineDashStyle: LineDashStyle.Solid, roundCap: roundCap);
        }

        /// <summary>
        /// Casing overload with a separate dash style for the inner and outer pens. The center pen
        /// stays transparent and solid.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor innerLineColor, float innerLineWidth, LineDashStyle innerLineDashStyle, GeoColor outerLineColor, float outerLineWidth, LineDashStyle outerLineDashStyle, bool roundCap)
        {
            return CreateSimpleLineStyle(centerlineColor: GeoColor.StandardColors.Transparent, centerlineWidth: 1, centerlineDashStyle: LineDashStyle.Solid, innerLineColor: innerLineColor, innerLineWidth: innerLineWidth, innerLineDashStyle: innerLineDashStyle, outerLineColor: outerLineColor, outerLineWidth: outerLineWidth, outerLineDashStyle: outerLineDashStyle, roundCap: roundCap);
        }

        /// <summary>
        /// Sets all three pens and makes every one of them solid.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, GeoColor innerLineColor, float innerLineWidth, GeoColor outerLineColor, float outerLineWidth, bool roundCap)
        {
            return CreateSimpleLineStyle(centerlineColor: centerlineColor, centerlineWidth: centerlineWidth, centerlineDashStyle: LineDashStyle.Solid, innerLineColor: innerLineColor, innerLineWidth: innerLineWidth, innerLineDashStyle: LineDashStyle.Solid, outerLineColor: outerLineColor, outerLineWidth: outerLineWidth, outerLineDashStyle: LineDashStyle.Solid, roundCap: roundCap);
        }

        /// <summary>
        /// Target of every other CreateSimpleLineStyle overload. It makes a new GeoPen for each of
        /// the three lines, so no two returned styles share a pen. When roundCap is true it rounds
        /// both ends of all three pens, transparent ones included. When it is false it leaves the
        /// caps at the GeoPen default.
        /// </summary>
        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, LineDashStyle centerlineDashStyle, GeoColor innerLineColor, float innerLineWidth, LineDashStyle innerLineDashStyle, GeoColor outerLineColor, float outerLineWidth, LineDashStyle outerLineDashStyle, bool roundCap)
        {
            GeoPen centerLinePen = new GeoPen(centerlineColor, centerlineWidth);
            centerLinePen.DashStyle = centerlineDashStyle;
            GeoPen innerLinePen = new GeoPen(innerLineColor, innerLineWidth);
            innerLinePen.DashStyle = innerLineDashStyle;
            GeoPen outerLinePen = new GeoPen(outerLineColor, outerLineWidth);
            outerLinePen.DashStyle = outerLineDashStyle;
            if (roundCap)
            {
                centerLinePen.StartCap = DrawingLineCap.Round;
                centerLinePen.EndCap = DrawingLineCap.Round;
                innerLinePen.StartCap = DrawingLineCap.Round;
                innerLinePen.EndCap = DrawingLineCap.Round;
                outerLinePen.StartCap = DrawingLineCap.Round;
                outerLinePen.EndCap = DrawingLineCap.Round;
            }
            // The LineStyle constructor takes its pens in the order outer, inner, center, which is
            // the reverse of this method's parameter order. Keep that mapping if either list
            // changes.
            return new LineStyle(outerLinePen, innerLinePen, centerLinePen);
        }

        /// <summary>
        /// Builds the style with the parameterless LineStyle constructor and then sets the pen
        /// properties, so it never rounds caps or sets dash styles. It copies only dashPattern[0]
        /// and dashPattern[1] into the center pen. A collection with fewer than two entries throws
        /// ArgumentOutOfRangeException from the Collection&lt;float&gt; indexer.
        /// </summary>
        private static LineStyle CreateRailWayStyle(GeoColor innerPenColor, float innerPenWidth, GeoColor outerPenColor, float outerPenWidth, GeoColor centerPenColor, float centerPenWidth, Collection<float> dashPattern)
        {
            LineStyle railway = new LineStyle();
            railway.InnerPen = new GeoPen(innerPenColor, innerPenWidth);
            railway.OuterPen = new GeoPen(outerPenColor, outerPenWidth);
            GeoPen centerPen = new GeoPen(centerPenColor, centerPenWidth);
            centerPen.DashPattern.Add(dashPattern[0]);
            centerPen.DashPattern.Add(dashPattern[1]);
            railway.CenterPen = centerPen;
            return railway;
        }
    }

    /// <summary>
    /// Holds, for each fixed distance N feet, the value N * width / extentFeet, where extentFeet is
    /// extentLengthBar converted to feet. All the values are set in the constructor and can only be
    /// read after that. default(FeetValues) holds zero in every field.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true,ApplyToMembers=false)]
    internal struct FeetValues
    {
        /// <summary>
        /// Each field vN holds the ratio for N feet. The declaration order is not numeric and does
        /// not matter to the calculations.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v10;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v100;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v1000;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v20;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v200;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v2000;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v30;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v300;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v40;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v400;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v50;
        [System.Reflection.Obfuscation(Exclude = true)]
        private double v500;

        /// <summary>
        /// Each field repeats the same conversion call with the same arguments, so all twelve
        /// ratios share one denominator and differ only by their constant N.
        /// </summary>
        public FeetValues(int width, double extentLengthBar, DistanceUnit distanceUnit)
        {
            // Worked example: if the extent converts to 2000 feet and width is 500, then v10 = 10
            // * 500 / 2000 = 2.5 and v2000 = 2000 * 500 / 2000 = 500. The product N * width is
            // computed in int arithmetic before the division, so it wraps for large widths. For
            // the 2000 case, width must stay at or below 1,073,741.
            v10 = 10 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v20 = 20 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v30 = 30 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v40 = 40 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v50 = 50 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v100 = 100 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v200 = 200 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v300 = 300 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v400 = 400 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v500 = 500 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            v1000 = 1000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
            // Largest constant, so this line is the first to wrap as width grows.
            v2000 = 2000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Feet);
        }

        /// <summary>
        /// Read-only accessors: the struct exposes no setters, so a FeetValues changes only by
        /// building a new one.
        /// </summary>
        internal double V10
        {
            get { return v10; }
        }

        internal double V20
        {
            get { return v20; }
        }

        internal double V30
        {
            get { return v30; }
        }

        internal double V40
        {
            get { return v40; }
        }

        internal double V50
        {
            get { return v50; }
        }

        internal double V100
        {
            get { return v100; }
        }

        internal double V200
        {
            get { return v200; }
        }

        internal double V300
        {
            get { return v300; }
        }

        internal double V400
        {
            get { return v400; }
        }

        internal double V500
        {
            get { return v500; }
        }

        internal double V1000
        {
            get { return v1000; }
        }

        internal double V2000
        {
            get { return v2000; }
        }
    }

    /// <summary>
    /// Plain mutable value type with public fields. Copies are independent, and the default value
    /// has X, Y and Intensity all zero.
    /// </summary>
    internal struct HeatPoint
    {
        public byte Intensity;
        public int X;
        public int Y;

        /// <summary>
        /// The constructor parameters come in the order x, y, intensity, not in the order the
        /// fields are declared, so callers must pass the coordinates first.
        /// </summary>
        public HeatPoint(int x, int y, byte intensity)
        {
            X = x;
            Y = y;
            Intensity = intensity;
        }
    }
}
