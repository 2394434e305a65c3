// Stand-in map server (stubs/MapServer): the NOAA feeds that 001's weather layers read, made up here:
// the fixed-width METAR station list (stations.txt), the hourly METAR cycle files (HHZ.TXT) for those
// stations, and the radar-only GIF of the continental US, with echoes it places itself.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace DalreNia.Stubs
{
    internal static class NoaaService
    {
        public const int RadarWidth = 3400;
        public const int RadarHeight = 1600;

        private sealed class Station
        {
            public string State;
            public string Name;
            public string Icao;
            public double Latitude;
            public double Longitude;
            public bool Metar;
            public int Priority;
        }

        /// <summary>Ten METAR stations spread over the US, one in Europe and one south of the equator; the last one never reports.</summary>
        private static readonly Station[] Stations = BuildStations();

        private static readonly object RadarLock = new object();
        private static long radarSlot = -1;
        private static byte[] radarGif;

        private static Station[] BuildStations()
        {
            Station[] stations = new Station[13];
            for (int i = 0; i < 10; i++)
            {
                stations[i] = new Station
                {
                    State = "S" + (char)('A' + i),
                    Name = "STAND-IN " + (i + 1).ToString("00", CultureInfo.InvariantCulture),
                    Icao = "KSA" + (char)('A' + i),
                    Latitude = 28.5 + (i % 4) * 5.25,
                    Longitude = -118.75 + (i / 4) * 17.5 + (i % 2) * 4.5,
                    Metar = true,
                    Priority = 1 + i % 6,
                };
            }
            stations[10] = new Station { State = "  ", Name = "STAND-IN EUROPE", Icao = "LSAA", Latitude = 47.25, Longitude = 8.5, Metar = true, Priority = 3 };
            stations[11] = new Station { State = "  ", Name = "STAND-IN SOUTH", Icao = "SSAA", Latitude = -23.5, Longitude = -46.75, Metar = true, Priority = 2 };
            // Listed as a METAR station, but no cycle file carries a report for it.
            stations[12] = new Station { State = "SZ", Name = "STAND-IN SILENT", Icao = "KSAZ", Latitude = 40.0, Longitude = -100.0, Metar = true, Priority = 1 };
            return stations;
        }

        /// <summary>stations.txt in its fixed columns: ICAO at 20, latitude at 39, longitude at 47, the METAR flag at 62, the display priority at 79.</summary>
        public static MapResponse StationList()
        {
            StringBuilder text = new StringBuilder();
            text.Append("!   Stand-in station list: made-up stations in the fixed columns of the NOAA list.\n");
            text.Append("!\n");
            text.Append("CD  STATION         ICAO  IATA  SYNOP   LAT     LONG   ELEV   M  N  V  U  A  C\n");
            text.Append("STAND-IN STATES    01-JAN-24\n");
            foreach (Station station in Stations)
            {
                text.Append(StationRow(station)).Append('\n');
            }
            // Rows the list keeps but that are no METAR stations: one without the flag, one without an ICAO id.
            text.Append(StationRow(new Station { State = "SX", Name = "STAND-IN NO METAR", Icao = "KSAX", Latitude = 35, Longitude = -90, Metar = false, Priority = 0 })).Append('\n');
            text.Append(StationRow(new Station { State = "SY", Name = "STAND-IN NO ICAO", Icao = "    ", Latitude = 36, Longitude = -91, Metar = true, Priority = 0 })).Append('\n');
            return new MapResponse { Body = Encoding.ASCII.GetBytes(text.ToString()) };
        }

        private static string StationRow(Station station)
        {
            char[] row = new string(' ', 83).ToCharArray();
            Put(row, 0, station.State);
            Put(row, 3, station.Name.PadRight(16).Substring(0, 16));
            Put(row, 20, station.Icao);
            Put(row, 26, station.Icao.Trim().Length == 4 ? station.Icao.Substring(1) : "   ");
            Put(row, 32, "72" + ((int)Math.Abs(station.Latitude * 10) % 1000).ToString("000", CultureInfo.InvariantCulture));
            Put(row, 39, DegreesMinutes(station.Latitude, 2) + (station.Latitude < 0 ? "S" : "N"));
            Put(row, 47, DegreesMinutes(station.Longitude, 3) + (station.Longitude < 0 ? "W" : "E"));
            Put(row, 55, "  10");
            if (station.Metar)
            {
                row[62] = 'X';
            }
            row[79] = (char)('0' + station.Priority);
            Put(row, 81, station.State == "  " ? "XX" : "US");
            return new string(row);
        }

        private static string DegreesMinutes(double value, int degreeDigits)
        {
            double absolute = Math.Abs(value);
            int degrees = (int)absolute;
            int minutes = (int)Math.Round((absolute - degrees) * 60);
            return degrees.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture) + " " + minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        private static void Put(char[] row, int index, string text)
        {
            text.CopyTo(0, row, index, text.Length);
        }

        /// <summary>
        /// A cycle file: per station a "yyyy/MM/dd HH:mm" line, then its report, then a blank line. Wind, clouds
        /// and temperature follow from the station and the hour, so each cycle differs and some are below zero.
        /// </summary>
        public static MapResponse MetarCycle(int hour)
        {
            DateTime now = DateTime.UtcNow;
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < Stations.Length - 1; i++)
            {
                int minute = (i * 5) % 60;
                int temperature = (i * 7 + hour * 3) % 50 - 15;
                int dewPoint = temperature - 2 - i % 5;
                string[] clouds = { "FEW040", "SCT025", "BKN012 OVC030" };
                text.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd} {1:00}:{2:00}\n", now, hour, minute);
                text.AppendFormat(CultureInfo.InvariantCulture, "{0} {1:00}{2:00}{3:00}Z {4:000}{5:00}KT 10SM {6} {7}/{8} A{9}\n\n",
                    Stations[i].Icao, now.Day, hour, minute, ((i * 3 + hour) % 36 + 1) * 10, 5 + (i + hour) % 20, clouds[i % 3],
                    Celsius(temperature), Celsius(dewPoint), 2980 + (i * 7 + hour) % 60);
            }
            return new MapResponse { Body = Encoding.ASCII.GetBytes(text.ToString()) };
        }

        private static string Celsius(int value)
        {
            return (value < 0 ? "M" : string.Empty) + Math.Abs(value).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The radar-only image: transparent, with a few echoes (rings of rising reflectivity) placed from the
        /// current six-minute slot, so that a later fetch can bring a different picture.
        /// </summary>
        public static MapResponse RadarImage()
        {
            long slot = DateTime.UtcNow.Ticks / TimeSpan.FromMinutes(6).Ticks;
            lock (RadarLock)
            {
                if (slot != radarSlot)
                {
                    radarGif = DrawRadar(slot);
                    radarSlot = slot;
                }
                return new MapResponse { ContentType = "image/gif", Body = radarGif };
            }
        }

        private static byte[] DrawRadar(long slot)
        {
            Color[] levels = { Color.FromArgb(4, 233, 231), Color.FromArgb(1, 159, 244), Color.FromArgb(2, 253, 2), Color.FromArgb(1, 197, 1), Color.FromArgb(253, 248, 2), Color.FromArgb(253, 149, 0), Color.FromArgb(253, 0, 0) };
            byte[] pixels = new byte[RadarWidth * RadarHeight];
            Random random = new Random((int)(slot % int.MaxValue));
            for (int echo = 0; echo < 8; echo++)
            {
                int centerX = 200 + random.Next(RadarWidth - 400);
                int centerY = 150 + random.Next(RadarHeight - 300);
                int radiusX = 60 + random.Next(180);
                int radiusY = 40 + random.Next(120);
                for (int y = Math.Max(0, centerY - radiusY); y < Math.Min(RadarHeight, centerY + radiusY); y++)
                {
                    for (int x = Math.Max(0, centerX - radiusX); x < Math.Min(RadarWidth, centerX + radiusX); x++)
                    {
                        double dx = (x - centerX) / (double)radiusX;
                        double dy = (y - centerY) / (double)radiusY;
                        double distance = Math.Sqrt(dx * dx + dy * dy);
                        if (distance < 1)
                        {
                            byte level = (byte)(1 + (int)((1 - distance) * levels.Length * 0.999));
                            pixels[y * RadarWidth + x] = Math.Max(pixels[y * RadarWidth + x], level);
                        }
                    }
                }
            }

            using (Bitmap bitmap = new Bitmap(RadarWidth, RadarHeight, PixelFormat.Format8bppIndexed))
            {
                ColorPalette palette = bitmap.Palette;
                palette.Entries[0] = Color.FromArgb(0, 0, 0, 0);
                for (int i = 1; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = i <= levels.Length ? levels[i - 1] : Color.Black;
                }
                bitmap.Palette = palette;

                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, RadarWidth, RadarHeight), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                for (int y = 0; y < RadarHeight; y++)
                {
                    Marshal.Copy(pixels, y * RadarWidth, data.Scan0 + y * data.Stride, RadarWidth);
                }
                bitmap.UnlockBits(data);
                return Pictures.TransparentGif(bitmap);
            }
        }
    }
}
