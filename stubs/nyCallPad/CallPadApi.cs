// Stand-in for the wireless keypad base station's SDK (nyCallPad), written for this project
// from the calls that ZXWireless makes. There is no radio here: keypad presses are read from
// the text file callpad.in in the program's folder, one press a line, written as
//     address|param|toV|toType|pjResult
// (the last three are optional and default to 0; toType may be a number or one letter, which
// gives its char code, so N is 78). Blank lines and lines starting with # are skipped. The file
// is read incrementally, so lines can be appended while the program runs. Every command sent to
// a keypad, evaluator or LED is written to standard output as one line starting with [callpad].
namespace nyCallPad
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A base station that takes keypad presses from callpad.in and prints what it would send.
    /// </summary>
    public class CallPadApi : IDisposable
    {
        private const string InputFileName = "callpad.in";

        private static readonly object outputLock = new object();

        private readonly object lck = new object();
        private readonly string inputPath;
        private readonly Dictionary<int, Queue<Press>> queues = new Dictionary<int, Queue<Press>>();
        private readonly Dictionary<int, int> lastWaitPrinted = new Dictionary<int, int>();
        private bool connected = false;
        private long offset = 0;
        private int currentAddress = 0;

        /// <summary>
        /// One line of callpad.in.
        /// </summary>
        private class Press
        {
            public int Address;
            public string Param;
            public int ToV;
            public int ToType;
            public int PjResult;
        }

        public CallPadApi(string folder)
        {
            inputPath = Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, InputFileName);
        }

        public bool Connect(byte comport)
        {
            lock (lck)
            {
                if (!connected)
                {
                    connected = true;
                    Print("[callpad] connect COM" + comport + ", keypad input from " + inputPath);
                }
                return true;
            }
        }

        public bool Disconnect()
        {
            lock (lck)
            {
                if (connected)
                {
                    connected = false;
                    Print("[callpad] disconnect");
                }
                return true;
            }
        }

        public bool ScanDevice(byte address, int waitPersions)
        {
            lock (lck)
            {
                if (!connected) return false;
                currentAddress = address;
                int last;
                if (!lastWaitPrinted.TryGetValue(address, out last) || last != waitPersions)
                {
                    lastWaitPrinted[address] = waitPersions;
                    Print("[callpad] scan " + address + " wait=" + waitPersions);
                }
                return true;
            }
        }

        /// <summary>
        /// Hands over the next press queued for the address of the last ScanDevice. The value
        /// passed in through address is not used. With nothing queued, address is set to 0 and
        /// the text is empty.
        /// </summary>
        public unsafe string GetResponseCommand(int* address, int* toV, int* toType, int* pjResult)
        {
            Press press = null;
            lock (lck)
            {
                if (connected)
                {
                    ReadNewLines();
                    Queue<Press> queue;
                    if (queues.TryGetValue(currentAddress, out queue) && queue.Count > 0)
                    {
                        press = queue.Dequeue();
                    }
                }
            }

            if (press == null)
            {
                *address = 0;
                *toV = 0;
                *toType = 0;
                *pjResult = 0;
                return "";
            }
            *address = press.Address;
            *toV = press.ToV;
            *toType = press.ToType;
            *pjResult = press.PjResult;
            return press.Param;
        }

        public bool setNumber(byte address, string number, int bltime)
        {
            Print("[callpad] setNumber " + address + " " + number + " bltime=" + bltime);
            return true;
        }

        public bool setLoginInfo(byte address, string info)
        {
            Print("[callpad] loginInfo " + address + " " + info);
            return true;
        }

        public bool CallPadClearHistoryRecord(int address)
        {
            Print("[callpad] clearHistory " + address);
            return true;
        }

        public bool CallPadreponse(byte address, string cmd)
        {
            Print("[callpad] reponse " + address + " " + cmd);
            return true;
        }

        public bool CallPad_LcdLine1Send(byte address, string content)
        {
            Print("[callpad] lcd " + address + " " + content);
            return true;
        }

        public bool Apprisemachine_sendStar(byte address, byte star)
        {
            Print("[callpad] apprise sendStar " + address + " " + star);
            return true;
        }

        public bool Apprisemachine_sendApriseTimeout(byte address, int timeout)
        {
            Print("[callpad] apprise timeout " + address + " " + timeout);
            return true;
        }

        public bool Apprisemachine_welcome(byte address)
        {
            Print("[callpad] apprise welcome " + address);
            return true;
        }

        public bool Apprisemachine_apprise(byte address)
        {
            Print("[callpad] apprise start " + address);
            return true;
        }

        public bool SendContent(int ledAddress, int lineNo, string content, byte algin, byte rowlen)
        {
            Print("[callpad] led " + ledAddress + " line=" + lineNo + " " + content + " algin=" + algin + " rowlen=" + rowlen);
            return true;
        }

        public bool COMP_Led_SendContent(int ledAddress, int x, int y, int w, int h, string content)
        {
            Print("[callpad] led " + ledAddress + " x=" + x + " y=" + y + " w=" + w + " h=" + h + " " + content);
            return true;
        }

        public void Dispose()
        {
            lock (lck)
            {
                connected = false;
                queues.Clear();
            }
        }

        /// <summary>
        /// Reads the complete lines appended to callpad.in since the last read into the queues.
        /// A line still being written (no line end yet) is left for the next read. Called under lck.
        /// </summary>
        private void ReadNewLines()
        {
            byte[] data;
            try
            {
                if (!File.Exists(inputPath))
                {
                    offset = 0;
                    return;
                }
                using (FileStream fs = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (fs.Length < offset) offset = 0;
                    if (fs.Length == offset) return;
                    fs.Seek(offset, SeekOrigin.Begin);
                    data = new byte[fs.Length - offset];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int n = fs.Read(data, read, data.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    if (read < data.Length) Array.Resize(ref data, read);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Print("[callpad] cannot read " + inputPath + ": " + ex.Message);
                return;
            }

            int end = Array.LastIndexOf(data, (byte)'\n');
            if (end < 0) return;
            bool atStart = offset == 0;
            offset += end + 1;

            string text = Encoding.UTF8.GetString(data, 0, end + 1);
            if (atStart && text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string error;
                Press press = Parse(line, out error);
                if (press == null)
                {
                    Print("[callpad] bad line: " + line + " (" + error + ")");
                    continue;
                }
                Queue<Press> queue;
                if (!queues.TryGetValue(press.Address, out queue))
                {
                    queue = new Queue<Press>();
                    queues[press.Address] = queue;
                }
                queue.Enqueue(press);
            }
        }

        private static Press Parse(string line, out string error)
        {
            string[] parts = line.Split('|');
            error = null;
            if (parts.Length < 2 || parts.Length > 5)
            {
                error = "expected address|param|toV|toType|pjResult";
                return null;
            }

            Press press = new Press();
            if (!int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out press.Address)
                || press.Address < 1 || press.Address > 255)
            {
                error = "address must be a number from 1 to 255";
                return null;
            }
            press.Param = parts[1].Trim();
            if (press.Param.Length == 0)
            {
                error = "param is empty";
                return null;
            }
            if (parts.Length > 2 && !ParseInt(parts[2], out press.ToV))
            {
                error = "toV must be a number";
                return null;
            }
            if (parts.Length > 3)
            {
                string t = parts[3].Trim();
                if (t.Length == 1 && !char.IsDigit(t[0]))
                {
                    press.ToType = t[0];
                }
                else if (!ParseInt(t, out press.ToType))
                {
                    error = "toType must be a number or one letter";
                    return null;
                }
            }
            if (parts.Length > 4 && !ParseInt(parts[4], out press.PjResult))
            {
                error = "pjResult must be a number";
                return null;
            }
            return press;
        }

        /// <summary>
        /// An empty field counts as 0.
        /// </summary>
        private static bool ParseInt(string s, out int value)
        {
            s = s.Trim();
            if (s.Length == 0)
            {
                value = 0;
                return true;
            }
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static void Print(string line)
        {
            lock (outputLock)
            {
                Console.WriteLine(line);
            }
        }
    }
}
