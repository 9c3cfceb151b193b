/*
 * Declares the operations a wireless device driver must provide: connecting on a COM port,
 * scanning, reading responses, and sending to callers, evaluators, LCD and LED displays. It also
 * carries a ComIsOpen flag that implementations keep up to date.
 */
namespace TelreBex
{
    using System;

    public abstract class WirelessService : IDisposable
    {
        public abstract bool ny_ConnectDevice(byte comport);
        public abstract bool ny_DisconnectDevice();
        public abstract bool ny_ScanDevice(int address, int waitPersions);
        /// <summary>
        /// The ref parameters carry the reply's values back to the caller; ZXWireless also reads
        /// address as an input.
        /// </summary>
        public abstract string ny_GetResponseCommand(ref int address, ref int toV, ref int toType,ref int pjResult);
        public abstract bool ny_SetNumber(int address, string pNumber,int bltime);

        public abstract bool ny_setLoginInfo(int address, string info);
        public abstract bool ny_ClearCallerHistoryRecord(int address);
        public abstract bool ny_CallReponse(int address, string cmd);
        public abstract bool ny_LCDLine1Send(int lcdAddress, string content);
        public abstract bool ny_Apprisemachine_sendStar(int address, int star);
        public abstract bool ny_Apprisemachine_sendApriseTimeout(int address, int timeout);
        public abstract bool ny_Apprisemachine_webcome(int address);
        public abstract bool ny_Apprisemachine_apprise(int address);
        public abstract bool ny_LED_SendContent(int ledAddress, int lineNo, string content, int algin, int rowlen);
        public abstract bool ny_LED_Show_Sendcontent(int ledaddress, int x, int y, int w, int h, string content);
        public bool ComIsOpen{get;set;}
        /// <summary>
        /// Disposing disconnects through the subclass's ny_DisconnectDevice and swallows any
        /// exception from it, so that call cannot make Dispose throw.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                ny_DisconnectDevice();
            }
            catch { }
        }
    }
}
