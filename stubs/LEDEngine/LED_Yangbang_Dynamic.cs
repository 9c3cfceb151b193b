// Stand-in for the YangBang LED screen SDK (dynamic area mode), written for this project from
// the calls in SvcManager. There is no screen here: each call returns 0 (success), the IP given
// to AddScreen_Dynamic is remembered per screen ID, and the text put into a dynamic area is
// written to standard output as "[led <ip>] area <n>: <text>". Nothing else is printed.
namespace LEDEngine
{
    using System.Collections.Generic;

    /// <summary>
    /// Dynamic-area LED screen calls that print area texts instead of sending them.
    /// </summary>
    public static class LED_Yangbang_Dynamic
    {
        private static readonly object lck = new object();
        private static readonly Dictionary<int, string> screenIps = new Dictionary<int, string>();

        public static int Initialize()
        {
            return 0;
        }

        /// <summary>
        /// Forgets the screens added since Initialize.
        /// </summary>
        public static int Uninitialize()
        {
            lock (lck)
            {
                screenIps.Clear();
            }
            return 0;
        }

        public static int AddScreen_Dynamic(int controllerType, int screenId, int sendMode, int width, int height,
            int screenType, int pixelMode, string comPort, int baudRate, string ip, int port,
            int serverMode, int barcode, string networkId, string serverIp, string serverAccessIp,
            int serverPort, string userName, string password, string statusFile)
        {
            lock (lck)
            {
                screenIps[screenId] = ip;
            }
            return 0;
        }

        public static int SendDeleteDynamicAreasCommand(int screenId, int deleteAll, string areaIds)
        {
            return 0;
        }

        public static int AddScreenDynamicArea(int screenId, int areaId, int runMode, int timeout,
            int allowProgramRelation, string relatedPrograms, int immediatePlay, int x, int y,
            int width, int height, int frameColor, int frameStyle, int frameSpeed, int frameShow,
            int frameWidth, int soundMode)
        {
            return 0;
        }

        public static int AddScreenDynamicAreaText(int screenId, int areaId, string text, int autoWrap,
            int alignment, string fontName, int fontSize, int bold, int fontColor, int showEffect,
            int speed, int stayTime)
        {
            string ip;
            lock (lck)
            {
                if (!screenIps.TryGetValue(screenId, out ip)) ip = "?";
                System.Console.WriteLine("[led " + ip + "] area " + areaId + ": " + text);
            }
            return 0;
        }

        public static int SendDynamicAreasInfoCommand(int screenId, int deleteMode, string areaIds)
        {
            return 0;
        }

        /// <summary>
        /// "OK" for 0, otherwise "error &lt;code&gt;". The language argument is not used.
        /// </summary>
        public static string GetErrorMessage(string language, int code)
        {
            return code == 0 ? "OK" : "error " + code;
        }
    }
}
