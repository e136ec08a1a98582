// Replaces the ordering service's web API: serves the three calls that the plug-in's ApiClient
// makes, on HttpListener, from a JSON data file that is read again for each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace TrnServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataPath;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public Server(string dataPath, string prefix)
        {
            _dataPath = dataPath;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var data = JsonNode.Parse(File.ReadAllText(_dataPath));
                    var answer = Answer(context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"],
                        JsonNode.Parse(reader.ReadToEnd()), data, out var status);
                    var bytes = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "");
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
        }

        private JsonNode Answer(string path, string authorization, JsonNode request, JsonNode data, out int status)
        {
            status = 200;
            if (path == "/api/1/access_token")
            {
                if ((string)request["apiLogin"] != (string)data["apiLogin"])
                {
                    status = 401;
                    return null;
                }

                var token = Guid.NewGuid().ToString();
                _tokens.Add(token);
                return new JsonObject { ["token"] = token };
            }

            if (authorization == null || !authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
            {
                status = 401;
                return null;
            }

            var organizationId = (string)data["organizationId"];
            switch (path)
            {
                case "/api/1/payment_types":
                    var ofOrganization = request["organizationIds"].AsArray().Any(x => SameId((string)x, organizationId));
                    return new JsonObject
                    {
                        ["paymentTypes"] = ofOrganization ? data["paymentTypes"].DeepClone() : new JsonArray()
                    };

                case "/api/1/deliveries/by_id":
                    var orderIds = request["orderIds"].AsArray().Select(x => (string)x).ToList();
                    var orders = SameId((string)request["organizationId"], organizationId)
                        ? data["orders"].AsArray().Where(o => orderIds.Any(id => SameId(id, (string)o["id"])))
                        : Enumerable.Empty<JsonNode>();
                    return new JsonObject { ["orders"] = new JsonArray(orders.Select(o => o.DeepClone()).ToArray()) };

                default:
                    status = 404;
                    return null;
            }
        }

        private static bool SameId(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
