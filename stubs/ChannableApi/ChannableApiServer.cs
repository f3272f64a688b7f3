// Stand-in for the Channable API server (v1 orders, shipment and cancel), serving the orders of a JSON file: not Channable's own.
// Usage: ChannableApi PREFIX ORDERS.json COMPANY PROJECT TOKEN
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ChannableApi
{
    public class ChannableApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefixPath;
        private readonly string company;
        private readonly string project;
        private readonly string token;
        private readonly TextWriter log;

        public JArray Orders { get; }

        public ChannableApiServer(string prefix, JArray orders, string company, string project, string token, TextWriter log)
        {
            prefixPath = new Uri(prefix).AbsolutePath;
            Orders = orders;
            this.company = company;
            this.project = project;
            this.token = token;
            this.log = log;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            new ChannableApiServer(args[0], JArray.Parse(File.ReadAllText(args[1])), args[2], args[3], args[4], Console.Out);
            Console.WriteLine("Channable API stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                var request = context.Request;
                int status;
                JObject reply;
                lock (Orders)
                {
                    try
                    {
                        (status, reply) = Answer(request);
                    }
                    catch (JsonException ex)
                    {
                        (status, reply) = Error(400, ex.Message);
                    }
                }
                log.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status + " " + (reply["message"] ?? "total " + reply["total"]));
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, JObject) Answer(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != "Bearer " + token)
            {
                return Error(401, "Invalid or missing bearer token");
            }
            var path = request.Url.AbsolutePath.Substring(prefixPath.Length).Split('/');
            if (path.Length < 6 || path[0] != "v1" || path[1] != "companies" || path[3] != "projects" || path[5] != "orders")
            {
                return Error(404, "Unknown endpoint");
            }
            if (path[2] != company || path[4] != project)
            {
                return Error(404, "Unknown company " + path[2] + " or project " + path[4]);
            }
            if (path.Length == 6 && request.HttpMethod == "GET")
            {
                return ListOrders(request);
            }
            var order = path.Length == 8 && request.HttpMethod == "POST" ? Orders.FirstOrDefault(o => (string)o["id"] == path[6]) : null;
            if (order == null || (path[7] != "shipment" && path[7] != "cancel"))
            {
                return Error(404, "Unknown order or endpoint");
            }
            if (path[7] == "cancel")
            {
                order["status_shipped"] = "cancelled";
                return (200, new JObject { ["status"] = "success", ["message"] = "Order " + path[6] + " cancelled" });
            }
            var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            order["status_shipped"] = "shipped";
            order["tracking_url"] = body["tracking_url"];
            return (200, new JObject { ["status"] = "success", ["message"] = "Order " + path[6] + " shipped" });
        }

        // Orders created within start_date and end_date (whole days, inclusive), newest first, the page from offset.
        private (int, JObject) ListOrders(HttpListenerRequest request)
        {
            var start = request.QueryString["start_date"] ?? string.Empty;
            var end = request.QueryString["end_date"] ?? "9999";
            var matching = Orders.Select(o => (Order: o, Created: ((DateTime)o["created"]).ToUniversalTime()))
                .Where(o => string.CompareOrdinal(o.Created.ToString("yyyy-MM-dd"), start) >= 0 && string.CompareOrdinal(o.Created.ToString("yyyy-MM-dd"), end) <= 0)
                .OrderByDescending(o => o.Created)
                .Select(o => o.Order)
                .ToList();
            var offset = int.Parse(request.QueryString["offset"] ?? "0");
            var limit = int.Parse(request.QueryString["limit"] ?? "100");
            return (200, new JObject { ["total"] = matching.Count, ["orders"] = new JArray(matching.Skip(offset).Take(limit)) });
        }

        private static (int, JObject) Error(int status, string message)
        {
            return (status, new JObject { ["status"] = "error", ["message"] = message });
        }
    }
}
