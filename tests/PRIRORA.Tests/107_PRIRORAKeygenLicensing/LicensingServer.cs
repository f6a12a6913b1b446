using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PRIRORA.Tests.KeygenLicensing
{
    /// <summary>
    /// A licensing server on the loopback interface for one test. It stands in for the licence server,
    /// so it always refuses: it answers each request with the refusal the test's handler gives for it
    /// ("METHOD path" under the account, and the body), or not found, never a valid licence, and keeps
    /// the requests it got.
    /// </summary>
    sealed class LicensingServer : IDisposable
    {
        public sealed class Request
        {
            public string Route;
            public string Body;
            public string Authorization;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Func<Request, Tuple<int, string>> handler;
        readonly List<Request> requests = new List<Request>();

        public LicensingServer(Func<Request, Tuple<int, string>> handler)
        {
            this.handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://localhost:" + port + "/v1/accounts";
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Uri { get; private set; }

        public List<Request> Requests
        {
            get { lock (requests) return new List<Request>(requests); }
        }

        public static Tuple<int, string> Answer(int status, string json)
        {
            return Tuple.Create(status, json);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var request = new Request
                {
                    Route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.Substring("/v1/accounts/acct/".Length),
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                    Authorization = context.Request.Headers["Authorization"]
                };
                lock (requests) requests.Add(request);
                var answer = handler(request);
                if (answer == null || answer.Item2.Replace(" ", "").Contains("\"valid\":true"))
                    answer = Answer(404, "{\"errors\":[{\"title\":\"Not found\",\"code\":\"NOT_FOUND\"}]}");
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/vnd.api+json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
