// Stand-in for the xsp4 web server, whose Debian build fails to start on this Mono: it serves a
// site folder on 127.0.0.1 through HttpListener, handing each request to ASP.NET (HttpRuntime) in
// the site's own application domain. Tests use SiteHost to send requests without the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SiteServer
{
    [Serializable]
    public class SiteResponse
    {
        public int Status;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body;

        public string Header(string name)
        {
            foreach (KeyValuePair<string, string> header in Headers)
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                    return header.Value;
            return null;
        }

        public string Text
        {
            get { return System.Text.Encoding.UTF8.GetString(Body); }
        }
    }

    /// <summary>
    /// Lives in the site's application domain and runs requests through HttpRuntime.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// path is the site-relative path ("blog/post/1/a.aspx"), query has no "?", headers are
        /// name and value pairs.
        /// </summary>
        public SiteResponse Process(string verb, string path, string query, string[][] headers, byte[] body, int port)
        {
            SiteWorkerRequest request = new SiteWorkerRequest(verb, path, query, headers, body, port);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            request.Response.Body = request.Output.ToArray();
            return request.Response;
        }
    }

    /// <summary>
    /// Used as is, SimpleWorkerRequest reports every request as a GET on port 80 and drops status
    /// codes and response headers. This subclass instead answers with the verb, port, headers and
    /// body it was given, and records status, headers and body bytes in Response and Output.
    /// </summary>
    internal class SiteWorkerRequest : SimpleWorkerRequest
    {
        private readonly string _Verb;
        private readonly string _Path;
        private readonly string _Query;
        private readonly string[][] _Headers;
        private readonly byte[] _Body;
        private readonly int _Port;
        public readonly SiteResponse Response = new SiteResponse();
        public readonly MemoryStream Output = new MemoryStream();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>
        /// TextWriter.Null goes to the base class, which writes response bodies to that writer; the
        /// body reaches Output through SendResponseFromMemory and SendResponseFromFile instead.
        /// </summary>
        public SiteWorkerRequest(string verb, string path, string query, string[][] headers, byte[] body, int port)
            : base(path, query, TextWriter.Null)
        {
            _Verb = verb;
            _Path = path;
            _Query = query ?? "";
            _Headers = headers;
            _Body = body ?? new byte[0];
            _Port = port;
            Response.Status = 200;
        }

        // The whole path is the file path, as on IIS; rewriters see it as the request gave it.
        public override string GetUriPath() { return "/" + _Path; }
        public override string GetFilePath() { return "/" + _Path; }
        public override string GetPathInfo() { return ""; }
        public override string GetRawUrl() { return _Query.Length > 0 ? "/" + _Path + "?" + _Query : "/" + _Path; }
        public override string GetQueryString() { return _Query; }
        public override string GetHttpVerbName() { return _Verb; }
        public override int GetLocalPort() { return _Port; }
        // The host the request names, as web servers give it; 127.0.0.1 without one.
        public override string GetServerName()
        {
            string host = GetKnownRequestHeader(HeaderHost);
            return string.IsNullOrEmpty(host) ? "127.0.0.1" : host.Split(':')[0];
        }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            foreach (string[] header in _Headers)
                if (string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))
                    return header[1];
            if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase) && _Body.Length > 0)
                return _Body.Length.ToString();
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> unknown = new List<string[]>();
            foreach (string[] header in _Headers)
                if (GetKnownRequestHeaderIndex(header[0]) < 0)
                    unknown.Add(header);
            return unknown.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return _Body; }
        public override int GetPreloadedEntityBodyLength() { return _Body.Length; }
        public override int GetTotalEntityBodyLength() { return _Body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            Response.Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Response.Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(data, 0, data.Length);
                Output.Write(data, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException();
        }

        public override void EndOfRequest()
        {
            Done.Set();
        }
    }

    /// <summary>
    /// SiteServer.exe [siteFolder] [port]: serves the folder (web/ by default) on 127.0.0.1.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : "web");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Serve(host, context, port); });
            }
        }

        private static void Serve(SiteHost host, HttpListenerContext context, int port)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                List<string[]> headers = new List<string[]>();
                foreach (string name in request.Headers.AllKeys)
                    headers.Add(new string[] { name, request.Headers[name] });
                string query = request.Url.Query.TrimStart('?');
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
                // The site's root address serves its default document, as xsp4 does.
                if (path.Length == 0)
                    path = "Default.aspx";
                SiteResponse response = host.Process(request.HttpMethod, path, query, headers.ToArray(), body.ToArray(), port);

                context.Response.StatusCode = response.Status;
                foreach (KeyValuePair<string, string> header in response.Headers)
                {
                    if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    else if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        context.Response.ContentType = header.Value;
                    else
                        context.Response.Headers.Add(header.Key, header.Value);
                }
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }
}
