using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Net.Cache;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Monitors the NOAA radar and gathers the latest locally. 
    /// </summary>
    public static class NoaaRadarMonitor
    {
        private static Bitmap radarImage;
        /// <summary>
        /// The default refresh interval is six minutes. It is read on every pass of the monitor
        /// loop, so a change takes effect without a restart.
        /// </summary>
        private static TimeSpan refreshInterval = new TimeSpan(0, 6, 0);
        private static DateTime lastRadarCacheUpdateUtc;
        private static bool continueMonitoring;
        private static Thread radarUpdateThread;

        /// <summary>
        /// Fires when the radar has been updated provides the latest local radar image.
        /// </summary>
        public static event EventHandler<RadarUpdatedNoaaRadarMonitorEventArgs> RadarUpdated;

        /// <summary>
        /// Fires when the radar is about to be updated but has not yet retrieved the latest cloud patterns.
        /// </summary>
        public static event EventHandler<RadarUpdatingNoaaRadarMonitorEventArgs> RadarUpdating;

        /// <summary>
        /// Gets or sets the radar refresh interval.
        /// </summary>
        /// <value>The refresh interval.</value>
        public static TimeSpan RefreshInterval
        {
            get { return refreshInterval; }
            set { refreshInterval = value; }
        }

        /// <summary>
        /// Starts monitoring the NOAA Radar.
        /// </summary>
        public static void StartMonitoring()
        {
            continueMonitoring = true;

            // Starting a second time only sets the flag while the old thread is still running.
            // This lets a Stop followed by a quick Start reuse the running loop instead of
            // launching a second one.
            if (radarUpdateThread == null || !radarUpdateThread.IsAlive)
            {
                // It runs as a background thread so it never keeps the process alive at exit.
                radarUpdateThread = new Thread(Monitor){IsBackground = true};
                radarUpdateThread.Start();
            }
        }

        /// <summary>
        /// Stops monitoring the NOAA Radar.
        /// </summary>
        public static void StopMonitoring()
        {
            // The loop checks this flag between sleeps, so the thread can take up to about three
            // seconds to end.
            continueMonitoring = false;
        }

        private static void Monitor()
        {
            while(continueMonitoring)
            {
                // The default DateTime.MinValue makes the first pass fetch at once.
                if (lastRadarCacheUpdateUtc.Add(refreshInterval) < DateTime.UtcNow)
                {
                    try
                    {
                        RadarUpdatingNoaaRadarMonitorEventArgs args = new RadarUpdatingNoaaRadarMonitorEventArgs();
                        OnRadarUpdating(args);

                        // Handlers can cancel a download by setting Cancel. The interval is not
                        // reset, so the check runs again on the next pass.
                        if (!args.Cancel)
                        {
                            WebRequest request = WebRequest.Create(new Uri(@"http://radar.weather.gov/ridge/Conus/RadarImg/latest_radaronly.gif"));
                            // Revalidate allows a conditional request, and an unchanged image
                            // comes back from cache and is skipped.
                            HttpRequestCachePolicy cachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Revalidate);
                            request.CachePolicy = cachePolicy;

                            using (WebResponse response = request.GetResponse())
                            {
                                // A cached response leaves lastRadarCacheUpdateUtc unchanged, so the
                                // server is asked again every three seconds until new data arrives.
                                if (!response.IsFromCache)
                                {
                                    // This locks on a string literal, and the same literal is used in
                                    // GetRadarImage. Because literals are interned, both places share
                                    // one lock object.
                                    lock("UsingRadarImage")
                                    {
                                        if (radarImage != null)
                                        {
                                            radarImage.Dispose();
                                        }

                                        // The bitmap is swapped under the lock so that GetRadarImage
                                        // never clones a disposed image. It is copied so that it does
                                        // not depend on the response stream after it is closed.
                                        using (Bitmap downloaded = new Bitmap(response.GetResponseStream()))
                                        {
                                            radarImage = new Bitmap(downloaded);
                                        }
                                    }

                                    lastRadarCacheUpdateUtc = DateTime.UtcNow;
                                    OnRadarUpdated(new RadarUpdatedNoaaRadarMonitorEventArgs());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //Don't throw for time-outs, but swallow exception and try again on the next pass
                    }
                }

                // This is the polling period. It sets how often the interval is checked and how
                // quickly a stop takes effect.
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Gets the local radar image.
        /// </summary>
        public static Bitmap GetRadarImage()
        {
            // Callers receive their own copy or a new blank bitmap, and they own and must dispose
            // of it.
            Bitmap image;
            
            if (radarImage != null)
            {
                lock("UsingRadarImage")
                {
                    image = (Bitmap)radarImage.Clone();
                }
            }
            else
            {
                // Before the first download, a blank 1600 by 3400 bitmap is returned in place of
                // the radar image.
                image = new Bitmap(1600, 3400);
            }

            return image;
        }

        private static void OnRadarUpdating(RadarUpdatingNoaaRadarMonitorEventArgs e)
        {
            // Copying the handler to a local guards against a subscriber removing itself between
            // the null check and the call. Handlers are called with a null sender on the monitor
            // thread.
            EventHandler<RadarUpdatingNoaaRadarMonitorEventArgs> handler = RadarUpdating;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        private static void OnRadarUpdated(RadarUpdatedNoaaRadarMonitorEventArgs e)
        {
            EventHandler<RadarUpdatedNoaaRadarMonitorEventArgs> handler = RadarUpdated;
            if (handler != null)
            {
                handler(null, e);
            }
        }
    }
}
