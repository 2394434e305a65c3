// Stand-in map server (stubs/MapServer): one HTTP request as the server read it, in origin form
// ("GET /path?query") or in proxy form ("GET http://host/path?query"), and the answer written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace DalreNia.Stubs
{
    internal sealed class MapRequest
    {
        public string Method;
        public string Scheme = "http";
        public string Host = string.Empty;
        public string Authority = string.Empty;
        public string Path = "/";
        public string Query = string.Empty;
        public string Body = string.Empty;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The requested address without its query, as the client named it (used for the links in capabilities).</summary>
        public string BaseUrl
        {
            get { return Scheme + "://" + Authority + Path; }
        }

        public string Url
        {
            get { return BaseUrl + (Query.Length > 0 ? "?" + Query : string.Empty); }
        }

        public string Param(string name)
        {
            string value;
            return Params.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Reads one request from the stream; returns null when the client closed it first.</summary>
        public static MapRequest Read(Stream stream)
        {
            string head = ReadHead(stream);
            if (string.IsNullOrEmpty(head))
            {
                return null;
            }

            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2)
            {
                throw new InvalidDataException("Bad request line: " + lines[0]);
            }

            MapRequest request = new MapRequest();
            request.Method = requestLine[0].ToUpperInvariant();
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            string target = requestLine[1];
            if (target.StartsWith("/", StringComparison.Ordinal))
            {
                string host;
                request.Authority = request.Headers.TryGetValue("Host", out host) ? host : "127.0.0.1";
                request.Host = request.Authority.Split(':')[0];
                int question = target.IndexOf('?');
                request.Path = question < 0 ? target : target.Substring(0, question);
                request.Query = question < 0 ? string.Empty : target.Substring(question + 1);
            }
            else
            {
                // Proxy form: the whole address of the host the client wanted stands in the request line.
                Uri uri = new Uri(target);
                request.Scheme = uri.Scheme;
                request.Authority = uri.Authority;
                request.Host = uri.Host;
                request.Path = uri.AbsolutePath;
                request.Query = uri.Query.TrimStart('?');
            }

            AddParams(request.Params, request.Query);

            string lengthText;
            if (request.Headers.TryGetValue("Content-Length", out lengthText))
            {
                string expect;
                if (request.Headers.TryGetValue("Expect", out expect) && expect.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(go, 0, go.Length);
                }

                // Only a body announced by Content-Length is read, unlike an HTTP/1.1 server,
                // which also takes a chunked body with no Content-Length; for one sent chunked,
                // Body stays empty.
                byte[] body = new byte[int.Parse(lengthText, CultureInfo.InvariantCulture)];
                int read = 0;
                while (read < body.Length)
                {
                    int n = stream.Read(body, read, body.Length - read);
                    if (n <= 0)
                    {
                        // If the client closes early, Body keeps only the bytes that arrived, with
                        // no error, so a short body is handled like a whole one.
                        break;
                    }
                    read += n;
                }
                request.Body = Encoding.UTF8.GetString(body, 0, read);

                string contentType;
                if (request.Headers.TryGetValue("Content-Type", out contentType) && contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    AddParams(request.Params, request.Body);
                }
            }

            return request;
        }

        private static void AddParams(Dictionary<string, string> target, string query)
        {
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                // A later pair with the same name overwrites an earlier one, and form fields in
                // the body overwrite query parameters, unlike ASP.NET, which keeps every value of
                // a repeated name.
                target[Decode(key)] = Decode(value);
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static string ReadHead(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int matched = 0;
            while (matched < 4)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.WriteByte((byte)b);
                matched = (b == '\r' && (matched == 0 || matched == 2)) || (b == '\n' && (matched == 1 || matched == 3)) ? matched + 1 : (b == '\r' ? 1 : 0);
                if (head.Length > 65536)
                {
                    throw new InvalidDataException("Request head too long.");
                }
            }
            return Encoding.ASCII.GetString(head.ToArray(), 0, (int)head.Length - 4);
        }
    }

    internal sealed class MapResponse
    {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];

        public static MapResponse Text(int status, string text)
        {
            return new MapResponse { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static MapResponse Xml(int status, string contentType, XDocument document)
        {
            // Unindented: the WMS layers count the child nodes of DCPType/HTTP, so no whitespace goes between elements.
            string text = document.Declaration + document.ToString(SaveOptions.DisableFormatting);
            return new MapResponse { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>
        /// Every answer closes the connection, unlike HTTP/1.1's default of keeping it open, so
        /// each connection carries exactly one request and one answer.
        /// </summary>
        public void Write(Stream stream, bool withBody)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(Status.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(Reason(Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(Body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            head.Append("Cache-Control: no-cache\r\n");
            // Mono's HttpWebRequest reads Proxy-Connection, not Connection, on the answers of a proxy.
            head.Append("Connection: close\r\nProxy-Connection: close\r\n\r\n");
            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (withBody)
            {
                stream.Write(Body, 0, Body.Length);
            }
            stream.Flush();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                // Any status other than the five listed gets the reason phrase Internal Server
                // Error, whatever its number.
                default: return "Internal Server Error";
            }
        }
    }
}
