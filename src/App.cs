namespace TelreBex
{
    using System.Configuration;
    using Queue.Engine.API;

    /// <summary>
    /// The program's settings, read from the appSettings of App.config.
    /// </summary>
    public static class App
    {
        public static readonly string AppName = Get("AppName");
        public static readonly string Ver = typeof(App).Assembly.GetName().Version.ToString();
        /// <summary>
        /// The media platform that GarteTix asks for players.
        /// </summary>
        public static readonly string WebUrl = Get("WebUrl");
        /// <summary>
        /// The UDP port of the LCD players.
        /// </summary>
        public static readonly int UdpPort = GetInt("UdpPort");
        /// <summary>
        /// Milliseconds between two tries of a failed UDP send.
        /// </summary>
        public static readonly int UdpInterval = GetInt("UdpInterval");
        /// <summary>
        /// The UDP port that the software keypads send to.
        /// </summary>
        public static readonly int SoldeVik = GetInt("SoldeVik");
        /// <summary>
        /// Milliseconds between two scans of the wireless keypads.
        /// </summary>
        public static readonly int ScanInterval = GetInt("ScanInterval");
        public static readonly int ServerID = GetInt("ServerID");
        /// <summary>
        /// Above 0, how often a call is announced, in place of the engine's voiceTimes.
        /// </summary>
        public static readonly int PlayTimes = GetInt("PlayTimes");
        /// <summary>
        /// When set, the announcement template in place of the engine's voiceFormat.
        /// </summary>
        public static readonly string VoiceFormat = Get("VoiceFormat");
        /// <summary>
        /// How long a keypad's display blinks a called ticket.
        /// </summary>
        public static readonly int Bltime = GetInt("Bltime");
        /// <summary>
        /// The pass-through screens: "playerId$win,win|playerId$win".
        /// </summary>
        public static readonly string ThroughScreenCode = Get("ThroughScreenCode");
        public static readonly int ThroughScreenPort = GetInt("ThroughScreenPort");
        /// <summary>
        /// The HTTP port of APIManager.
        /// </summary>
        public static readonly int ApiPort = GetInt("ApiPort");
        public static readonly string Language = Get("Language");

        /// <summary>
        /// A new connection to the queue engine.
        /// </summary>
        public static AppEngineWCF NewAE
        {
            get { return new AppEngineWCF(); }
        }

        private static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        private static int GetInt(string key)
        {
            int value;
            return int.TryParse(Get(key), out value) ? value : 0;
        }
    }
}
