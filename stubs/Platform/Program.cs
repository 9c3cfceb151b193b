// Stand-in for the media platform server that GarteTix asks for players; serves POST /sw.aspx from players.json on the loopback port; written for this project.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    /// <summary>
    /// Usage: mono Platform.exe [url] [playersFile]. Answers PlayerService.FindByDeviceId and
    /// PlayerService.GetAllPlayers from a JSON array of players until it is killed.
    /// </summary>
    public static class Program
    {
        private static JArray players;

        /// <summary>
        /// Checks the url, loads the players, listens and blocks until Enter, Ctrl+C or a kill.
        /// </summary>
        public static int Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "players.json");
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != "http" || uri.Host != "127.0.0.1")
            {
                Console.Error.WriteLine("[platform] refusing to start: the url must be http://127.0.0.1:<port>/, got " + url);
                return 2;
            }
            players = JArray.Parse(File.ReadAllText(file, Encoding.UTF8));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("[platform] listening on " + url + " with " + players.Count + " players from " + file);
            string page = uri.AbsolutePath + "sw.aspx";
            new Thread(() => Serve(listener, page)) { IsBackground = true }.Start();

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            // Enter stops it; end of stdin (background, /dev/null) does not.
            new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            // The serving thread is a background thread, so returning ends the process.
            return 0;
        }

        /// <summary>
        /// Answers requests one at a time.
        /// </summary>
        private static void Serve(HttpListener listener, string page)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx = listener.GetContext();
                int status = 200;
                string body;
                try
                {
                    body = Answer(ctx.Request, page, ref status);
                }
                catch (Exception ex)
                {
                    // Arguments that are not a JSON array are the caller's fault.
                    status = ex is JsonException ? 400 : 500;
                    body = "error: " + ex.Message;
                    Console.WriteLine("[platform] error " + ex.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Returns the JSON reply for one request, or a short text with status 404 or 400.
        /// Throws a JsonException when the arguments are not a JSON array.
        /// </summary>
        private static string Answer(HttpListenerRequest request, string page, ref int status)
        {
            if (request.HttpMethod != "POST" || !string.Equals(request.Url.AbsolutePath, page, StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("[platform] " + request.HttpMethod + " " + request.Url.AbsolutePath + " -> 404");
                status = 404;
                return "not found: only POST " + page;
            }
            string text;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(text, Encoding.UTF8);
            string method = form["method"];
            string arguments = form["arguments"];
            Console.WriteLine("[platform] " + method + " " + arguments);
            if (form["responderID"] != "common" || form["class"] != "PlayerService")
            {
                status = 400;
                return "bad request: responderID must be common and class PlayerService";
            }
            JArray argList = JArray.Parse(arguments ?? "");
            if (method == "GetAllPlayers")
            {
                return players.ToString(Formatting.None);
            }
            if (method == "FindByDeviceId" && argList.Count == 1)
            {
                string id = (string)argList[0];
                JToken found = players.FirstOrDefault(p => (string)p["DeviceId"] == id);
                return found == null ? "null" : found.ToString(Formatting.None);
            }
            status = 400;
            return "bad request: unknown method " + method;
        }
    }
}
