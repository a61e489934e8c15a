// Stand-in for the PipelineDeals web API, which cannot be had here: it serves the arrays of a JSON
// data file ({"companies": [...], "people": [...]}) page by page on 127.0.0.1, as
// GET /api/v3/<array>.json?page=&per_page=&api_key=, and answers 401 to a missing or wrong key.
// Start: PipelineDealsApi PORT API_KEY DATA_FILE
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PipelineDealsApi
{
    public class PipelineDealsApiStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly JObject _data;

        public PipelineDealsApiStandIn(int Port, string ApiKey, JObject Data)
        {
            _apiKey = ApiKey;
            _data = Data;
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (new PipelineDealsApiStandIn(int.Parse(args[0]), args[1], JObject.Parse(File.ReadAllText(args[2]))))
            {
                Console.WriteLine($"PipelineDeals API stand-in listening on http://127.0.0.1:{args[0]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext Context)
        {
            var query = Context.Request.QueryString;
            string path = Context.Request.Url.AbsolutePath;
            var rows = path.StartsWith("/api/v3/") && path.EndsWith(".json")
                ? _data[path.Substring(8, path.Length - 13)] as JArray
                : null;
            if (query["api_key"] != _apiKey)
            {
                Send(Context, 401, new JObject { ["error"] = "Invalid api_key" });
            }
            else if (rows == null)
            {
                Send(Context, 404, new JObject { ["error"] = "Not found" });
            }
            else
            {
                int page = int.TryParse(query["page"], out var p) ? p : 1;
                int perPage = int.TryParse(query["per_page"], out var pp) ? pp : 200;
                Send(Context, 200, new JObject
                {
                    ["entries"] = new JArray(rows.Skip((page - 1) * perPage).Take(perPage)),
                    ["pagination"] = new JObject
                    {
                        ["page"] = page,
                        ["pages"] = (rows.Count + perPage - 1) / perPage,
                        ["per_page"] = perPage,
                        ["total"] = rows.Count
                    }
                });
            }
        }

        private static void Send(HttpListenerContext Context, int StatusCode, JObject Body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Body.ToString(Formatting.None));
            Context.Response.StatusCode = StatusCode;
            Context.Response.ContentType = "application/json";
            Context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            Context.Response.Close();
        }
    }
}
