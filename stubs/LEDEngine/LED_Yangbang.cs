// Stand-in for the YangBang LED screen SDK (program mode), written for this project from the
// calls in SvcManager. There is no screen here: each call returns 0 (success), the IP given to
// AddScreen is remembered per screen ID, and the text put into an area is written to standard
// output as "[led <ip>] area <n>: <text>". Nothing else is printed.
namespace LEDEngine
{
    using System.Collections.Generic;

    /// <summary>
    /// Program-mode LED screen calls that print area texts instead of sending them.
    /// </summary>
    public static class LED_Yangbang
    {
        private static readonly object lck = new object();
        private static readonly Dictionary<int, string> screenIps = new Dictionary<int, string>();

        public static int DeleteScreen(int screenId)
        {
            lock (lck)
            {
                screenIps.Remove(screenId);
            }
            return 0;
        }

        public static int AddScreen(int controllerType, int screenId, int sendMode, int width, int height,
            int screenType, int pixelMode, int option1, int option2, int option3, int option4, int option5,
            string comPort, int baudRate, string ip, int port, int serverMode, int barcode,
            string networkId, string serverIp, string serverAccessIp, int serverPort, string userName,
            string password, string localIp, int localPort, string gprsId, int gprsPort,
            string gprsServer, string statusFile)
        {
            lock (lck)
            {
                screenIps[screenId] = ip;
            }
            return 0;
        }

        public static int SendScreenInfo(int screenId, int command, int option)
        {
            return 0;
        }

        public static int AddScreenProgram(int screenId, int programType, int playLength,
            int startYear, int startMonth, int startDay, int endYear, int endMonth, int endDay,
            int monday, int tuesday, int wednesday, int thursday, int friday, int saturday, int sunday,
            int startHour, int startMinute, int endHour, int endMinute)
        {
            return 0;
        }

        public static int AddScreenProgramBmpTextArea(int screenId, int programIndex, int x, int y, int width, int height)
        {
            return 0;
        }

        public static int AddScreenProgramAreaBmpTextText(int screenId, int programIndex, int areaIndex, string text,
            int singleLine, int alignment, string fontName, int fontSize, int bold, int fontColor,
            int showEffect, int speed, int stayTime)
        {
            string ip;
            lock (lck)
            {
                if (!screenIps.TryGetValue(screenId, out ip)) ip = "?";
                System.Console.WriteLine("[led " + ip + "] area " + areaIndex + ": " + text);
            }
            return 0;
        }

        /// <summary>
        /// "OK" for 0, otherwise "error &lt;code&gt;".
        /// </summary>
        public static string GetErrorMessage(int code)
        {
            return code == 0 ? "OK" : "error " + code;
        }
    }
}
