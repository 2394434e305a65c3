// Stand-in gateway server: the host that serves the web app of the folder above its bin/ on 127.0.0.1
// (Debian 12's xsp4 4.2 does not start under Mono 6.8): this folder's, or 002's page from a copy of it
// in WebApplication1/src/bin/. Usage: mono bin/GatewayServer.exe [port], default 8080.
// Prints "Listening on <url of the folder's page>" when ready, then runs until the process is stopped.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace GatewayServer
{
    public class GatewayHost : MarshalByRefObject
    {
        private HttpListener listener;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            GatewayHost host = (GatewayHost)ApplicationHost.CreateApplicationHost(typeof(GatewayHost), "/", root);
            string url = host.Listen(port, root);
            Console.WriteLine("Listening on " + url + Path.GetFileName(Directory.GetFiles(root, "*.as?x")[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs in the web app's domain: takes the requests and hands each to ASP.NET.</summary>
        public string Listen(int port, string root)
        {
            string prefix = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(state => HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context, root)));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return prefix;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
