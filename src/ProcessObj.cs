namespace TelreBex
{
    using System.Collections.Generic;
    using System.Linq;
    using Queue.Engine.API;

    /// <summary>
    /// What a keypad (by pad address or by window number) is doing now, and the devices of its
    /// window.
    /// </summary>
    public class ProcessObj
    {
        public int CallAddress { get; set; }
        public string WinNumber { get; set; }
        public NYCommon.CallState State { get; set; }
        public queueuser User { get; set; }
        public queuewin Win { get; set; }
        public queuerecordhis RecordHis { get; set; }
        public queueservertype ServerType { get; set; }

        public int LedAddress { get; set; }
        public string YangBangLedIp { get; set; }
        public string LcdPlayerId { get; set; }
        public List<string> LcdShowPlayerIDs { get; set; } = new List<string>();
        public string EvaluatingAddress { get; set; }
        public string EvaluatingComport { get; set; }

        /// <summary>
        /// Takes the device columns of the window.
        /// </summary>
        public void ParseAddress(queuewin win)
        {
            LedAddress = win.LedAddress;
            YangBangLedIp = win.YangBangLedIp;
            LcdPlayerId = win.LcdPlayerId;
            LcdShowPlayerIDs = (win.LcdShowPlayerIDs ?? "").Split(',').Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
            EvaluatingAddress = win.EvaluatingAddress;
            EvaluatingComport = win.EvaluatingComport;
        }

        /// <summary>
        /// Reads the window's CallID "channel|address"; 0 and 0 when it is empty or bad.
        /// </summary>
        public static void ParseCallAddress(queuewin win, out int address, out int channel)
        {
            address = 0;
            channel = 0;
            string[] parts = (win.CallID ?? "").Split('|');
            if (parts.Length != 2 || !int.TryParse(parts[0], out channel) || !int.TryParse(parts[1], out address))
            {
                address = 0;
                channel = 0;
            }
        }
    }
}
