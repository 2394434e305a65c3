// Stand-in for the CAD helper that 001's CadFeatureSource loads by reflection (CadDumper.CadDumper,
// constructed with the drawing's path, GetCadFeatures() giving each feature with its style). It reads
// an ASCII DXF drawing (group code / value line pairs): the colours of its layers (TABLES section) and
// its LINE, LWPOLYLINE and POINT entities (ENTITIES section); other entities are skipped. An entity
// of colour BYLAYER (256, or no colour) takes its layer's colour; AutoCAD colour indexes 1 to 9 map
// to their colours, white (7) drawn black as on paper, other indexes gray.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DalreNia.CalteTo.Core;

namespace CadDumper
{
    public class CadDumper
    {
        private readonly string cadPathFilename;

        public CadDumper(string cadPathFilename)
        {
            this.cadPathFilename = cadPathFilename;
        }

        public Dictionary<Feature, Style> GetCadFeatures()
        {
            List<KeyValuePair<int, string>> pairs = ReadPairs(cadPathFilename);
            Dictionary<string, int> layerColors = new Dictionary<string, int>();
            Dictionary<Feature, Style> result = new Dictionary<Feature, Style>();

            string section = null;
            for (int i = 0; i < pairs.Count; i++)
            {
                if (pairs[i].Key != 0)
                {
                    continue;
                }
                if (pairs[i].Value == "SECTION" && i + 1 < pairs.Count && pairs[i + 1].Key == 2)
                {
                    section = pairs[i + 1].Value;
                    continue;
                }
                if (pairs[i].Value == "ENDSEC")
                {
                    section = null;
                    continue;
                }

                // An entry runs from its 0 pair to the next one.
                int end = i + 1;
                while (end < pairs.Count && pairs[end].Key != 0)
                {
                    end++;
                }
                List<KeyValuePair<int, string>> entry = pairs.GetRange(i + 1, end - i - 1);

                if (section == "TABLES" && pairs[i].Value == "LAYER")
                {
                    string name = Value(entry, 2);
                    if (name != null)
                    {
                        // A negative layer colour marks the layer as off in DXF; this stub keeps
                        // only the colour, so that layer's entities are still drawn.
                        layerColors[name] = Math.Abs(Int(entry, 62, 7));
                    }
                }
                else if (section == "ENTITIES")
                {
                    int colorIndex = Int(entry, 62, 256);
                    string layer = Value(entry, 8) ?? "0";
                    // DXF colour 0 is BYBLOCK, meaning the colour of the enclosing block; this
                    // stub takes the layer colour, as for BYLAYER.
                    if (colorIndex == 256 || colorIndex == 0)
                    {
                        colorIndex = layerColors.ContainsKey(layer) ? layerColors[layer] : 7;
                    }
                    AddEntity(pairs[i].Value, entry, layer, ToColor(colorIndex), result);
                }
            }

            return result;
        }

        private static void AddEntity(string type, List<KeyValuePair<int, string>> entry, string layer, GeoColor color, Dictionary<Feature, Style> result)
        {
            BaseShape shape;
            Style style;
            switch (type)
            {
                case "LINE":
                    shape = new LineShape(new[] { new Vertex(Double(entry, 10), Double(entry, 20)), new Vertex(Double(entry, 11), Double(entry, 21)) });
                    style = new LineStyle(new GeoPen(color, 2));
                    break;
                case "LWPOLYLINE":
                    // This stub ignores bulges (group 42), which make DXF segments arcs, so every
                    // segment is drawn straight.
                    List<double> xs = entry.Where(p => p.Key == 10).Select(p => ParseDouble(p.Value)).ToList();
                    List<double> ys = entry.Where(p => p.Key == 20).Select(p => ParseDouble(p.Value)).ToList();
                    List<Vertex> vertices = xs.Zip(ys, (x, y) => new Vertex(x, y)).ToList();
                    if ((Int(entry, 70, 0) & 1) == 1)
                    {
                        vertices.Add(vertices[0]);
                        shape = new PolygonShape(new RingShape(vertices));
                        style = new AreaStyle(new GeoPen(color, 2));
                    }
                    else
                    {
                        shape = new LineShape(vertices);
                        style = new LineStyle(new GeoPen(color, 2));
                    }
                    break;
                case "POINT":
                    shape = new PointShape(Double(entry, 10), Double(entry, 20));
                    style = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(color), 6);
                    break;
                default:
                    return;
            }

            Dictionary<string, string> columns = new Dictionary<string, string>
            {
                { "Layer", layer },
                { "EntityType", type },
                { "Handle", Value(entry, 5) ?? string.Empty }
            };
            result.Add(new Feature(shape, columns), style);
        }

        private static GeoColor ToColor(int index)
        {
            switch (index)
            {
                case 1: return GeoColor.FromArgb(255, 255, 0, 0);
                case 2: return GeoColor.FromArgb(255, 255, 255, 0);
                case 3: return GeoColor.FromArgb(255, 0, 255, 0);
                case 4: return GeoColor.FromArgb(255, 0, 255, 255);
                case 5: return GeoColor.FromArgb(255, 0, 0, 255);
                case 6: return GeoColor.FromArgb(255, 255, 0, 255);
                case 7: return GeoColor.FromArgb(255, 0, 0, 0);
                case 8: return GeoColor.FromArgb(255, 128, 128, 128);
                case 9: return GeoColor.FromArgb(255, 192, 192, 192);
                default: return GeoColor.FromArgb(255, 160, 160, 160);
            }
        }

        private static List<KeyValuePair<int, string>> ReadPairs(string path)
        {
            string[] lines = File.ReadAllLines(path);
            List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim()));
            }
            return pairs;
        }

        private static string Value(List<KeyValuePair<int, string>> entry, int code)
        {
            foreach (KeyValuePair<int, string> pair in entry)
            {
                if (pair.Key == code)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        private static int Int(List<KeyValuePair<int, string>> entry, int code, int missing)
        {
            string value = Value(entry, code);
            return value == null ? missing : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double Double(List<KeyValuePair<int, string>> entry, int code)
        {
            return ParseDouble(Value(entry, code));
        }

        private static double ParseDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
