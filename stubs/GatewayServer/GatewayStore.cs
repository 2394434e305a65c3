// Stand-in gateway server: the in-memory store of the web app, shared by its web services. It lives as
// long as the app runs; every table is read and written under Lock.
using System;
using System.Configuration;
using System.Data;

namespace GatewayServer
{
    public static class GatewayStore
    {
        public static readonly object Lock = new object();

        /// <summary>Posted location messages: Number, DeviceId, UtcDateTime, Longitude, Latitude, XmlMessage.</summary>
        public static readonly DataTable Messages = NewTable("Messages", "Number", typeof(int), "DeviceId", typeof(string), "UtcDateTime", typeof(DateTime), "Longitude", typeof(decimal), "Latitude", typeof(decimal), "XmlMessage", typeof(string));

        /// <summary>Device commands: DeviceCommandMessageID, ApplicationId, DeviceID, Status, XmlMessage.</summary>
        public static readonly DataTable Commands = NewTable("Commands", "DeviceCommandMessageID", typeof(Guid), "ApplicationId", typeof(string), "DeviceID", typeof(string), "Status", typeof(string), "XmlMessage", typeof(string));

        /// <summary>Logged device errors: Number, DeviceId, Source, Message.</summary>
        public static readonly DataTable Errors = NewTable("Errors", "Number", typeof(int), "DeviceId", typeof(string), "Source", typeof(string), "Message", typeof(string));

        /// <summary>The one API key the stand-in was set up with (appSettings "ApiKey" of Web.config).</summary>
        public static bool IsApiKey(string apiKey)
        {
            string key = ConfigurationManager.AppSettings["ApiKey"];
            return !string.IsNullOrEmpty(key) && key == apiKey;
        }

        /// <summary>The rows as DataSet XML, one element per row holding one element per column.</summary>
        public static string ToDataSetXml(DataTable table, string filter)
        {
            DataSet ds = new DataSet();
            lock (Lock)
            {
                DataTable copy = table.Clone();
                foreach (DataRow row in table.Select(filter))
                    copy.ImportRow(row);
                ds.Tables.Add(copy);
            }
            return ds.GetXml();
        }

        private static DataTable NewTable(string name, params object[] columns)
        {
            DataTable table = new DataTable(name);
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            return table;
        }
    }
}
