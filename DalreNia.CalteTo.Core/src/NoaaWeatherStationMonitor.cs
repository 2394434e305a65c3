/*
 * Keeps an in-memory table of weather stations keyed by four-character station ID and refreshes it
 * on a background thread with raw and decoded METAR reports and a Fahrenheit temperature.
 * StartMonitoring launches the loop in Monitor. Once RefreshInterval has passed since the last
 * successful refresh, Monitor raises StationsUpdating, loads the station list on first use through
 * LoadStations, merges the current hourly cycle files through DownloadAndApplyStationUpdates, and
 * then raises StationsUpdated. GetStations hands out deep copies of only the stations that have a
 * parsed temperature. The cache and the timestamp are static and shared between the monitor thread
 * and callers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A static class responsible for monitoring metar data.
    /// </summary>
    public static class NoaaWeatherStationMonitor
    {
        /// <summary>
        /// Replaced as a whole by LoadStations only while it is empty. After that, entries are
        /// updated in place, so GetStations reads the same dictionary the monitor thread writes.
        /// </summary>
        private static ConcurrentDictionary<string, Feature> stationsCache = new ConcurrentDictionary<string, Feature>();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first pass of Monitor refreshes at once. It is
        /// advanced only after a refresh completes without throwing.
        /// </summary>
        private static DateTime lastStationsCacheUpdateUtc;
        private static TimeSpan refreshInterval = new TimeSpan(0, 15, 0);
        private static bool continueMonitoring;
        private static Thread weatherStationUpdateThread;

        public static event EventHandler<StationsUpdatedNoaaWeatherStationMonitorEventArgs> StationsUpdated;
        public static event EventHandler<StationsUpdatingNoaaWeatherStationMonitorEventArgs> StationsUpdating;

        public static TimeSpan RefreshInterval { get { return refreshInterval; } set { refreshInterval = value; } }

        public static void StartMonitoring()
        {
            continueMonitoring = true;

            // A second call while the thread is alive only sets the flag again, so at most one
            // monitor thread runs. Being a background thread, it does not keep the process alive.
            if (weatherStationUpdateThread == null || !weatherStationUpdateThread.IsAlive)
            {
                weatherStationUpdateThread = new Thread(Monitor) { IsBackground = true };
                weatherStationUpdateThread.Start();
            }
        }

        private static void Monitor()
        {
            // StopMonitoring only clears this flag, so the loop ends after its current refresh and
            // sleep, up to about three seconds later.
            while (continueMonitoring)
            {
                // With the default 15 minutes and a last refresh at 10:00 UTC, this test turns
                // true on the first pass after 10:15.
                if (lastStationsCacheUpdateUtc.Add(refreshInterval) < DateTime.UtcNow)
                {
                    try
                    {
                        var args = new StationsUpdatingNoaaWeatherStationMonitorEventArgs();
                        OnStationsUpdating(args);
                        // A cancelled refresh leaves the timestamp unchanged, so StationsUpdating
                        // is raised again on every three-second pass until a handler lets it
                        // proceed.
                        if (!args.Cancel)
                        {
                            // The station list is fetched only while the cache is empty, so a
                            // download that left it empty is tried again on the next refresh.
                            if (stationsCache.Count == 0)
                            {
                                stationsCache = LoadStations();
                            }
                            DownloadAndApplyStationUpdates();

                            // Any exception above, including a failed cycle download, skips this
                            // line. The refresh is then retried on the next three-second pass
                            // instead of after a full interval.
                            lastStationsCacheUpdateUtc = DateTime.UtcNow;

                            OnStationsUpdated(new StationsUpdatedNoaaWeatherStationMonitorEventArgs());
                        }
                    }
                    catch (Exception)
                    { }
                }

                Thread.Sleep(3000);
            }
        }

        public static Dictionary<string, Feature> GetStations()
        {
            var returningDictionary = new Dictionary<string, Feature>();
            foreach (var station in stationsCache)
            {
                // -999 marks stations with no parsed temperature, and those are left out. Each
                // kept entry is a deep copy, so callers cannot change the shared cache.
                if (station.Value.ColumnValues["Temperature"] != "-999") //only return valid temperature stations
                {
                    returningDictionary.Add(station.Key, station.Value.CloneDeep(ReturningColumnsType.AllColumns));
                }
            }

            return returningDictionary;
        }

        public static void StopMonitoring()
        {
            continueMonitoring = false;
        }

        private static ConcurrentDictionary<string, Feature> LoadStations()
        {
            var stations = new ConcurrentDictionary<string, Feature>();

            var data = new List<string>();
            // A failed download leaves data empty, so the method returns an empty dictionary
            // rather than throwing.
            try
            {
                WebRequest request = WebRequest.Create(new Uri("http://www.aviationweather.gov/static/adds/metars/stations.txt"));
                WebResponse response = request.GetResponse();
                using (StreamReader sourceStreamReader = new StreamReader(response.GetResponseStream()))
                {
                    string content = sourceStreamReader.ReadToEnd();

                    data = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
                }
            }
            catch (Exception)
            {
            }

            foreach (string row in data)
            {
                try
                {
                    // Rows are fixed-width and read by character offset. Rows of 64 characters or
                    // fewer, rows without "X" at offset 62, and rows with a blank station ID are
                    // skipped.
                    if (row.Length > 63)
                    {
                        if (row.Substring(62, 1) == "X")
                        {
                            if (row.Substring(20, 4) != "    ") //name is not blank
                            {
                                //Latitude Degrees
                                double latitude = DecimalDegreesHelper.GetDecimalDegreeFromDegreesMinutesSeconds(Convert.ToInt32(row.Substring(39, 2), CultureInfo.InvariantCulture), Convert.ToInt32(row.Substring(42, 2), CultureInfo.InvariantCulture), 0);
                                //Latitude Hemisphere
                                if (row.Substring(44, 1) == "S") latitude = latitude * -1;

                                //Longitude Degrees
                                double longitude = DecimalDegreesHelper.GetDecimalDegreeFromDegreesMinutesSeconds(Convert.ToInt32(row.Substring(47, 3), CultureInfo.InvariantCulture), Convert.ToInt32(row.Substring(51, 2), CultureInfo.InvariantCulture), 0);
                                //Longitude Hemisphere
                                if (row.Substring(53, 1) == "W") longitude = longitude * -1;

                                // Feature takes longitude first, then latitude. Rows shorter than
                                // 80 characters throw at the DisplayPriority read and are dropped
                                // by the catch below.
                                var station = new Feature(longitude, latitude);
                                station.ColumnValues.Add("StationId", row.Substring(20, 4));    //4-letter station ID, left justified
                                station.ColumnValues.Add("PlaceName", row.Substring(3, 16));     //16 chars representing Place Name
                                station.ColumnValues.Add("DisplayPriority", row.Substring(79, 1));     //NWS CSS display priority 0 = lowest, 5 = highest
                                // Description, Metar and Temperature start as placeholders that
                                // DownloadAndApplyStationUpdates fills in. The -999 keeps the
                                // station hidden from GetStations until then.
                                station.ColumnValues.Add("Description", "");
                                station.ColumnValues.Add("Metar", "");    //Raw metar will go here
                                station.ColumnValues.Add("Temperature", "-999");
                                // For a duplicate station ID, TryAdd keeps the first row seen.
                                stations.TryAdd(station.ColumnValues["StationId"], station);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return stations;
        }

        private static Collection<Uri> GetCurrentCycleUris()
        {
            var returningCollection = new Collection<Uri>();

            var currentCycle = DateTime.UtcNow.Hour;
            var minute = DateTime.UtcNow.Minute;

            //Eg. current date time is 4:50pm, then the most properable cycle are 16 and 17 cycle.
            if (minute > 45)
            {
                // At 16:50 UTC both 16Z and 17Z are fetched, and at 23:50 the modulo wraps the
                // second file to 00Z. At 16:30 only 16Z is fetched.
                returningCollection.Add(new Uri("ftp://tgftp.nws.noaa.gov/data/observations/metar/cycles/" + currentCycle.ToString("00", CultureInfo.InvariantCulture) + "Z.TXT"));
                returningCollection.Add(new Uri("ftp://tgftp.nws.noaa.gov/data/observations/metar/cycles/" + ((currentCycle + 1) % 24).ToString("00", CultureInfo.InvariantCulture) + "Z.TXT"));
            }
            else
            {
                returningCollection.Add(new Uri("ftp://tgftp.nws.noaa.gov/data/observations/metar/cycles/" + currentCycle.ToString("00", CultureInfo.InvariantCulture) + "Z.TXT"));
            }

            return returningCollection;
        }

        private static void DownloadAndApplyStationUpdates()
        {
            //Aviation weather stations have hourly cycles, but they're not always current. 
            var urisToTry = GetCurrentCycleUris();

            // Files are applied in the order GetCurrentCycleUris returns them, so a station
            // present in both keeps the report from the later cycle. Download errors are not
            // caught here and end the whole refresh in Monitor.
            foreach (var uri in urisToTry)
            {
                WebRequest request = WebRequest.Create(uri);
                WebResponse response = request.GetResponse();

                Stream responseStream = response.GetResponseStream();
                string responseString;

                using (StreamReader reader = new StreamReader(responseStream))
                {
                    string content = reader.ReadToEnd();
                    responseString = content;
                }
                string[] responseData = responseString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                foreach (string row in responseData)
                {
                    if (row.Length > 16)
                    {
                        // The first four characters of a report row are taken as its station ID.
                        // Reports for IDs not in the cache are only written to the debug output.
                        string stationId = row.Substring(0, 4);

                        if (stationsCache.ContainsKey(stationId))
                        {
                            stationsCache[stationId].ColumnValues["Metar"] = row;
                        }
                        else
                        {
                            Debug.WriteLine("Missing Station: " + stationId);
                        }
                    }
                }

                // Runs over every cached station, not just those touched by this file, so stations
                // still holding a report from an earlier file or refresh are decoded again. Each
                // iteration writes only its own feature's columns.
                Parallel.ForEach(stationsCache, currentFeature =>
                {
                    try
                    {
                        if (currentFeature.Value.ColumnValues["Metar"] != string.Empty)
                        {
                            string decodedMetar = NoaaMetarDecoder.DecodeMetar(currentFeature.Value.ColumnValues["Metar"]);
                            currentFeature.Value.ColumnValues["Description"] = decodedMetar;
                            // Reset first so that a decoded report without a readable temperature
                            // does not keep an older value.
                            currentFeature.Value.ColumnValues["Temperature"] = "-999";

                            // The negative form is searched first because the plain "Temperature:
                            // " search would also match it and then read the minus sign. For
                            // "Temperature: -05" the two characters after the prefix give 5, which
                            // is negated to -5 and converts to 23 °F.
                            int index = decodedMetar.IndexOf("Temperature: -", StringComparison.OrdinalIgnoreCase);
                            if (index != -1)
                            {
                                int temp = 0;
                                bool parsed = int.TryParse(decodedMetar.Substring(index + 14, 2), out temp);
                                if (parsed)
                                {
                                    currentFeature.Value.ColumnValues["Temperature"] = ConvertCelsiusToFahrenheit((temp * -1).ToString(CultureInfo.InvariantCulture));
                                }
                            }
                            else
                            {
                                index = decodedMetar.IndexOf("Temperature: ", StringComparison.OrdinalIgnoreCase);
                                if (index != -1)
                                {
                                    int temp = 0;
                                    // For "Temperature: 12" this reads 12 and stores 53.6 °F. Only
                                    // the two characters after the prefix are read.
                                    bool parsed = int.TryParse(decodedMetar.Substring(index + 13, 2), out temp);
                                    if (parsed)
                                    {
                                        currentFeature.Value.ColumnValues["Temperature"] = ConvertCelsiusToFahrenheit((temp).ToString(CultureInfo.InvariantCulture));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        private static string ConvertCelsiusToFahrenheit(string celsiusString)
        {
            // The -999 marker passes through unchanged. Any other text that fails to parse
            // converts as 0, giving 32.
            if (celsiusString != "-999")
            {
                double celsius = 0;
                double.TryParse(celsiusString, out celsius);
                return (((1.8 * celsius) + 32).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return "-999";
            }
        }

        private static void OnStationsUpdated(StationsUpdatedNoaaWeatherStationMonitorEventArgs e)
        {
            var handler = StationsUpdated;
            // The class is static, so handlers receive a null sender.
            if (handler != null) handler(null, e);
        }

        private static void OnStationsUpdating(StationsUpdatingNoaaWeatherStationMonitorEventArgs e)
        {
            var handler = StationsUpdating;
            if (handler != null) handler(null, e);
        }
    }
}
