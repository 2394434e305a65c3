// Stand-in gateway server: one HTTP request taken by GatewayHost's listener, as ASP.NET reads and answers it.
// The answer is kept in memory and sent whole at the end of the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace GatewayServer
{
    internal class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly string root;
        private readonly string filePath;
        private readonly string pathInfo;
        private readonly MemoryStream body = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context, string root)
        {
            this.context = context;
            this.root = root;
            // The file path ends at the first segment naming a file, e.g. /GatewayManager.asmx of
            // /GatewayManager.asmx/PostDeviceMessage; the rest is the path info.
            string path = context.Request.Url.AbsolutePath;
            filePath = path;
            pathInfo = "";
            for (int i = path.IndexOf('/', 1); i > 0; i = path.IndexOf('/', i + 1))
            {
                if (File.Exists(MapPath(path.Substring(0, i))))
                {
                    filePath = path.Substring(0, i);
                    pathInfo = path.Substring(i);
                    break;
                }
            }
        }

        public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
        public override string GetQueryString() { return context.Request.Url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + context.Request.ProtocolVersion; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return "127.0.0.1"; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return root + Path.DirectorySeparatorChar; }
        public override string GetFilePath() { return filePath; }
        public override string GetFilePathTranslated() { return MapPath(filePath); }
        public override string GetPathInfo() { return pathInfo; }
        public override string MapPath(string virtualPath) { return Path.Combine(root, virtualPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)); }

        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return new byte[0]; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }
        public override int ReadEntityBody(byte[] buffer, int size) { return context.Request.InputStream.Read(buffer, 0, size); }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // The listener sets these itself from the answer it sends.
            if (name == "Content-Length" || name == "Transfer-Encoding" || name == "Connection" || name == "Keep-Alive")
                return;
            if (name == "Content-Type")
                context.Response.ContentType = value;
            else
                context.Response.Headers[name] = value;
        }

        public override void SendResponseFromMemory(byte[] data, int length) { body.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                file.Seek(offset, SeekOrigin.Begin);
                int read = file.Read(data, 0, data.Length);
                body.Write(data, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // Unlike the file-name overload above, a response sent from a file handle is not
            // supported here and fails the request with NotSupportedException.
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            context.Response.ContentLength64 = body.Length;
            body.WriteTo(context.Response.OutputStream);
            context.Response.Close();
        }
    }
}
