// Stand-in for the SDK's API server, which can't be had: a small console server on 127.0.0.1 (HttpListener)
// speaking the protocol that README.md sets out. installations answers new guids and the store setup from
// app.json; events keeps each batch in a file and prints a line per event; payments refuses every receipt
// (unpaid) unless a test's own call set AcceptPayments.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public class ApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        /// <summary>
        /// Set only by a test's own call; until then every receipt is refused.
        /// </summary>
        public bool AcceptPayments;

        /// <summary>
        /// Serves on the port; app.json is read from the folder, and event batches are kept in its
        /// events folder.
        /// </summary>
        public ApiServer(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "events"));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Arguments: the port, then the folder of app.json (by default the program's own).
        /// </summary>
        public static void Main(string[] args)
        {
            new ApiServer(int.Parse(args[0]), args.Length > 1 ? args[1] : AppContext.BaseDirectory);
            Console.WriteLine("API server on http://127.0.0.1:" + args[0] + "/ (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string answer = "";
                context.Response.StatusCode = Answer(context.Request.Url.AbsolutePath.Trim('/'), body, ref answer);
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        private int Answer(string path, string body, ref string answer)
        {
            JsonNode request;
            try
            {
                request = JsonNode.Parse(body);
            }
            catch (JsonException)
            {
                return 400;
            }
            switch (path)
            {
                case "installations":
                    if (request?["device"]?["app"] is not JsonObject)
                        return 400;
                    JsonObject app = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "app.json"))).AsObject();
                    app["deviceToken"] = Guid.NewGuid().ToString();
                    app["userGuid"] = Guid.NewGuid().ToString();
                    Console.WriteLine("installation of app " + request["device"]["app"]["id"] + ": " + app["freemiumType"]);
                    answer = app.ToJsonString();
                    return 200;

                case "events":
                    JsonArray events = request as JsonArray;
                    if (events == null || events.Any(e => e?["eventType"] == null))
                        return 400;
                    File.WriteAllText(Path.Combine(folder, "events", "batch" + Guid.NewGuid() + ".json"), body);
                    foreach (JsonNode e in events)
                    {
                        Console.WriteLine("event " + e["eventType"] + ": " +
                            string.Join(", ", Enumerable.Range(1, 10).Select(i => e["param" + i]?.ToString())));
                    }
                    return 200;

                case "payments/android":
                case "payments/ios":
                    if (request?["receipt"] == null)
                        return 400;
                    Console.WriteLine(path + ": " + (AcceptPayments ? "accepted" : "refused (unpaid)"));
                    return AcceptPayments ? 200 : 402;
            }
            return 404;
        }
    }
}
