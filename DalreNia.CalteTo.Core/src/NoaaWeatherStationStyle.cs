/*
 * Draws NOAA weather station points as weather icons with their temperature, skipping any icon
 * that would overlap one already drawn. On first use, DrawCore loads the icons from embedded
 * resources and keeps the 500 features with the lowest DisplayPriority. It then picks an icon for
 * each station by searching its Description text and hands it to DrawNonOverlappingImage. That
 * method keeps a per-draw list of the screen boxes already taken. GetRequiredColumnNamesCore
 * requests the three columns these methods read, and DrawSampleCore shows a single clear-sky icon
 * as the style's sample.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class NoaaWeatherStationStyle : Style
    {
        /// <summary>
        /// This icon cache is excluded from serialization. After deserialization it is null, and
        /// the next DrawCore reloads it.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, GeoImage> weatherImages;

        public NoaaWeatherStationStyle()
        {
        }

        /// <summary>
        /// DisplayPriority must be an integer string under the invariant culture, or the ordering
        /// throws. Description and Temperature must also be present for every drawn point, because
        /// they are read by key.
        /// </summary>
        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (weatherImages == null)
            {
                LoadWeatherImages();
            }

            //Trim down the number of stations drawn to 500.
            List<Feature> trimFeatures = features.OrderBy(x => Convert.ToInt32(x.ColumnValues["DisplayPriority"], CultureInfo.InvariantCulture)).Take(500).ToList();

            // This list starts empty on each draw, so overlap is judged only among icons from this
            // call. Features come in ascending DisplayPriority, so lower values claim screen space
            // first.
            Collection<RectangleShape> recordsDrawn = new Collection<RectangleShape>();

            foreach (Feature feature in trimFeatures)
            {
                // Non-point features are skipped.
                if (feature.GetWellKnownType() == WellKnownType.Point)
                {
                    PointShape weatherStationPointShape = (PointShape)feature.GetShape();
                    // The branches below test substrings in order using case-sensitive ordinal
                    // Contains, and the first match wins. "Rain and Snow" gets snow_heavy because
                    // Snow is tested before Rain. "Freezing Rain" gets rain_heavy, not snow_light,
                    // because Rain is tested before Freezing.
                    string weatherField = feature.ColumnValues["Description"];

                    // Descriptions containing TEST VALUE draw nothing.
                    if (weatherField.Contains("TEST VALUE"))
                    {
                        //Don't do anything
                    }
                    else if (weatherField.Contains("Sandstorm") || weatherField.Contains("Duststorm") || weatherField.Contains("Dust/Sand") || weatherField.Contains("Sand") || weatherField.Contains("Volcanic") || weatherField.Contains("Widespread dust"))
                    {
                        // Each key must exist among the loaded resource names, or the dictionary
                        // indexer throws KeyNotFoundException.
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["dust_or_sand_storm"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Funnel"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["tornado"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Thunderstorms"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["thunderstorm"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Smoke") || weatherField.Contains("Fog") || weatherField.Contains("Haze"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["fog_haze_smoke"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Hail") || weatherField.Contains("Ice Crystals") || weatherField.Contains("Ice Pellets"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["hail"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Snow"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["snow_heavy"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Rain"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["rain_heavy"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Drizzle"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["rain_light"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Mist"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["mist"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Freezing"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["snow_light"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Overcast"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["overcast_clouds"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Scattered"))
                    {
                        // Scattered and Broken share the few_clouds_day icon.
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["few_clouds_day"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Broken"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["few_clouds_day"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else if (weatherField.Contains("Clear sky"))
                    {
                        DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["clear_day"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                    }
                    else
                    {
                        //Sometimes whole words are highlighted in these weather strings.
                        //We need to filter the single chracter highlights.
                        if (weatherField.Length > 4)
                        {
                            // Unmatched text longer than four characters falls back to clear_day.
                            // Shorter unmatched text draws nothing.
                            DrawNonOverlappingImage(feature, recordsDrawn, canvas, weatherImages["clear_day"], weatherStationPointShape.X, weatherStationPointShape.Y, DrawingLevel.LabelLevel, 0, 0, 0);
                        }
                    }
                }
            }
        }

        protected override void DrawSampleCore(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            // Reads the clear_day icon straight from the resources rather than from the cache and
            // stretches it over the whole canvas. The using block disposes the image after
            // drawing.
            System.IO.Stream imageStream = thisAssembly.GetManifestResourceStream("DalreNia.CalteTo.GeoStyles.Noaa.Images.clear_day.png");
            using (GeoImage geoImage = new GeoImage(imageStream))
            {
                canvas.DrawWorldImage(geoImage, 0d, 0d, canvas.Width, canvas.Height, DrawingLevel.LabelLevel);
            }
        }

        private void LoadWeatherImages()
        {
            weatherImages = new Dictionary<string, GeoImage>();
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            // Every embedded resource under this prefix becomes an icon.
            string[] resourceNames = thisAssembly.GetManifestResourceNames().Where(r => r.StartsWith("DalreNia.CalteTo.GeoStyles.Noaa.Images")).ToArray();

            foreach (string fullName in resourceNames)
            {
                System.IO.Stream imageStream = thisAssembly.GetManifestResourceStream(fullName);
                GeoImage geoImage = new GeoImage(imageStream);
                // The key is the last dotted segment before the extension. For example,
                // ...Noaa.Images.clear_day.png first loses .png and then keeps clear_day. Two
                // resources with the same key but different extensions make Add throw
                // ArgumentException.
                string name = fullName.Remove(fullName.LastIndexOf('.'));
                name = name.Substring(name.LastIndexOf('.') + 1);
                weatherImages.Add(name, geoImage);
            }
        }

        private static void DrawNonOverlappingImage(Feature feature, Collection<RectangleShape> recordsDrawn, GeoCanvas canvas, GeoImage image, double x, double y, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotationAngle)
        {
            // Overlap is judged in screen pixels, so the station is converted from world
            // coordinates using the canvas extent and size.
            ScreenPointF weatherStationScreenPoint = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, new PointShape(x, y), canvas.Width, canvas.Height);
            //For weather images, we need to calculate the overlap. In this case we expect them to be a maximum of 50 pixesl wide and 80 tall.
            RectangleShape imageRecord = new RectangleShape(weatherStationScreenPoint.X - 25, weatherStationScreenPoint.Y + 25, weatherStationScreenPoint.X + 25, weatherStationScreenPoint.Y - 50);
            // The box is 50 pixels wide, centred on the station, and 75 pixels tall, reaching 25
            // pixels on one side of the point and 50 on the other. Any intersection with a box
            // already drawn in this call suppresses both the icon and its temperature.
            bool alreadyExsists = false;

            foreach (RectangleShape record in recordsDrawn)
            {
                if (record.Intersects(imageRecord))
                {
                    alreadyExsists = true;
                    break;
                }
            }

            if (!alreadyExsists)
            {
                recordsDrawn.Add(imageRecord);
                // The icon is drawn at its own pixel size, without scaling to the map extent.
                canvas.DrawWorldImageWithoutScaling(image, x, y, drawingLevel, xOffset, yOffset, rotationAngle);

                // The value -999 marks a missing temperature. Any other value is drawn with a
                // degree sign in black 10-point Arial with a white pen of width 4, placed just off
                // the station point.
                if (feature.ColumnValues["Temperature"] != "-999")
                {
                    //Draw the temperature on top of the image.
                    canvas.DrawTextWithScreenCoordinate(feature.ColumnValues["Temperature"].ToString() + "°", new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Black), new GeoPen(GeoColor.StandardColors.White, 4), weatherStationScreenPoint.X - 3, weatherStationScreenPoint.Y + 22, DrawingLevel.LabelLevel);
                }
            }
        }

        protected override Collection<string> GetRequiredColumnNamesCore()
        {
            // Adds the three columns read during drawing. Any name the base already lists is
            // skipped, so no name appears twice.
            Collection<string> baseNames = base.GetRequiredColumnNamesCore();
            if (!baseNames.Contains("Description"))
            {
                baseNames.Add("Description");
            }

            if (!baseNames.Contains("Temperature"))
            {
                baseNames.Add("Temperature");
            }

            if (!baseNames.Contains("DisplayPriority"))
            {
                baseNames.Add("DisplayPriority");
            }

            return baseNames;
        }
    }

}
