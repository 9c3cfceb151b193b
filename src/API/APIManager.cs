/*
 * Serves a loopback HTTP endpoint whose three paths forward to matching SvcManager calls. Start
 * opens the listener once and runs Listen on a background thread, which accepts requests and hands
 * each to Handle on the thread pool. Handle picks the call by path, reads the JSON body and the
 * cmd query value, and answers with the ResponseModel as JSON under status 200, 404 or 400.
 */
namespace TelreBex.API
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;
    using Newtonsoft.Json;
    using Queue.Helper;
    using RendaDex.Media.Model.API;
    using TelreBex.Services;

    /// <summary>
    /// The HTTP API on 127.0.0.1:App.ApiPort: POST /ShowWindow, /ShowSynthesize and
    /// /ShowEvaluation with a JSON QueueAPIModel body and the screen message in the query's cmd.
    /// Each calls the SvcManager method of its name and answers its ResponseModel as JSON.
    /// </summary>
    public static class APIManager
    {
        /// <summary>
        /// The shape that the three SvcManager methods assigned in Handle share, so one call site
        /// serves every path.
        /// </summary>
        private delegate void ShowCall(QueueAPIModel queueApi, string cmd, out ResponseModel model);

        private static HttpListener listener = null;

        /// <summary>
        /// Starts the listener; once started, later calls do nothing.
        /// </summary>
        public static void Start()
        {
            if (listener != null) return;
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", App.ApiPort));
            listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
            NTrace.LogAppMessage(App.AppName, "API listening on port {0}", App.ApiPort);
        }

        private static void Listen()
        {
            while (true)
            {
                // Blocks until a request arrives; the local declared on each pass gives each
                // queued lambda its own context.
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(o => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            ResponseModel model = new ResponseModel();
            int status = 200;
            try
            {
                ShowCall call = null;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/ShowWindow":
                        call = SvcManager.ShowWindow;
                        break;
                    case "/ShowSynthesize":
                        call = SvcManager.ShowSynthesize;
                        break;
                    case "/ShowEvaluation":
                        call = SvcManager.ShowEvaluation;
                        break;
                }
                // Unknown paths and non-POST methods both get 404 with the usage text.
                if (call == null || context.Request.HttpMethod != "POST")
                {
                    status = 404;
                    model.Msg = "POST /ShowWindow, /ShowSynthesize or /ShowEvaluation";
                }
                else
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    // A body of JSON null yields null, which is replaced by an empty model so the
                    // call never receives null.
                    QueueAPIModel queueApi = JsonConvert.DeserializeObject<QueueAPIModel>(body) ?? new QueueAPIModel();
                    // A missing cmd parameter passes null; the value is URL-decoded as UTF-8.
                    string cmd = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8)["cmd"];
                    call(queueApi, cmd, out model);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or calling becomes status 400 with the
                // exception text as Msg.
                status = 400;
                model.Msg = ex.Message;
                NTrace.LogAppError(App.AppName, ex);
            }
            // A failure while answering, such as a client that has gone away, is only logged.
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }
    }
}
