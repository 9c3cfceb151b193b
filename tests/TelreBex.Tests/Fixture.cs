namespace TelreBex.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json.Linq;
    using Queue.Engine.API;
    using Queue.Helper;
    using TelreBex.Services;

    /// <summary>
    /// Puts the program back on the shipped engine data, and helpers to watch what it does.
    /// </summary>
    internal static class Fixture
    {
        private static bool started = false;

        /// <summary>
        /// Reloads the engine from engine.json with the given Global settings changed
        /// ("needLogin=true"), forgets the keypads' state and reads the config again. The
        /// service is started and stopped once first, which makes its session.
        /// </summary>
        public static void Reset(params string[] settings)
        {
            if (!started)
            {
                started = true;
                SvcManager.StartThread();
                SvcManager.StopThread();
            }
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(FileHelper.AssemblyFolder, "engine.json")));
            foreach (string setting in settings)
            {
                string[] pair = setting.Split('=');
                data["queueconfig"].First(c => (string)c["SysName"] == pair[0])["MoreInfo"] = pair[1];
            }
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            AppEngineWCF.Load(file);
            File.Delete(file);
            DBManager.ClearAllObjs();
            foreach (string win in new[] { "1", "2", "3" }) VirtualProcHelper.Remove(win);
            PhysicalProcHelper.Remove(1);
            PhysicalProcHelper.Remove(2);
            SvcManager.ParseConfig();
        }

        public static ResponseModel Send(string winNumber, string cmd, string session = null)
        {
            ResponseModel response;
            SvcManager.VirtualCall(new RequestModel { WinNumber = winNumber, Cmd = cmd, Session = session }, out response);
            return response;
        }

        public static queuerecordhis His(string queue)
        {
            using (AppEngineWCF ae = new AppEngineWCF())
            {
                return ae.QueueRecordHisService_TryGetQueueRecordHisByQueue(queue);
            }
        }

        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// What the program writes to standard output while the action runs, and until the
        /// output holds the awaited text (or 5 s pass).
        /// </summary>
        public static string Capture(Action action, string awaited = null)
        {
            StringWriter writer = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                action();
                if (awaited != null) Until(() => writer.ToString().Contains(awaited));
                return writer.ToString();
            }
            finally
            {
                Console.SetOut(old);
            }
        }

        private static Thread platform;

        /// <summary>
        /// Runs the platform stand-in (stubs/Platform) on App.WebUrl with its players.json, and
        /// waits until it listens.
        /// </summary>
        public static void StartPlatform()
        {
            if (platform != null) return;
            string[] args = { App.WebUrl, Path.Combine(FileHelper.AssemblyFolder, "players.json") };
            platform = new Thread(() => Platform.Program.Main(args));
            platform.IsBackground = true;
            platform.Start();
            Until(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", new Uri(App.WebUrl).Port)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }
    }

    /// <summary>
    /// A UDP port on 127.0.0.1 that the program sends to.
    /// </summary>
    internal class UdpInbox : IDisposable
    {
        private readonly UdpClient client;

        public UdpInbox(int port)
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            client.Client.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// The next datagram (GBK text); a SocketException when none comes in time.
        /// </summary>
        public string Next()
        {
            IPEndPoint from = null;
            return Encoding.GetEncoding("gbk").GetString(client.Receive(ref from));
        }

        /// <summary>
        /// Reads until the text comes; false when it does not.
        /// </summary>
        public bool Expect(string text)
        {
            try
            {
                while (Next() != text)
                {
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
