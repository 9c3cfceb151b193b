/*
 * Implements WirelessService by forwarding each call to a zxAPI instance created from the assembly
 * folder. Integer addresses and values are narrowed to bytes before most calls, and ComIsOpen
 * follows connect and disconnect. On disposal the device is disconnected before zxAPI is released.
 */
namespace TelreBex
{
    using System;
    using Queue.Helper;

    public class ZXWireless : WirelessService
    {
        #region member variables defination
        nyCallPad.CallPadApi zxAPI = null;
        #endregion end of definitions.

        #region constructor / destructor
        /// <summary>
        /// constructor
        /// </summary>
        public ZXWireless()
        {
            string assembly = FileHelper.AssemblyFolder;
            // Every other method dereferences zxAPI without a null check, so they rely on this
            // constructor having set it.
            zxAPI = new nyCallPad.CallPadApi(assembly);
        }
        #endregion end of constructor./destructor

        #region public method define

        public override void Dispose()
        {
            // The order matters: base.Dispose calls ny_DisconnectDevice, which uses zxAPI, so
            // zxAPI can only be disposed afterwards.
            base.Dispose();
            if (zxAPI != null)
            {
                zxAPI.Dispose();
            }
        }

        /// <summary>
        /// 连接无线模块。
        /// </summary>
        public override bool ny_ConnectDevice(byte comport)
        {
            // ComIsOpen mirrors the connect result, so a failed connect leaves it false.
            this.ComIsOpen = zxAPI.Connect(comport);
            return this.ComIsOpen;
        }

        /// <summary>
        /// 断开无线模块及关闭程序。
        /// </summary>
        public override bool ny_DisconnectDevice()
        {
            bool bRe = zxAPI.Disconnect();
            // The flag is cleared whatever Disconnect returns.
            this.ComIsOpen = false;
            return bRe;
        }

        public override bool ny_ScanDevice(int address, int waitPersions)
        {
            // In an unchecked context the (byte) cast keeps only the low eight bits, so address
            // 300 becomes 44. The same holds for the byte casts below.
            return zxAPI.ScanDevice((byte)address, waitPersions);
        }

        /// <summary>
        /// 接收响应的消息。
        /// </summary>
        public override unsafe string ny_GetResponseCommand(ref int address, ref int toV, ref int toType , ref int pjResult)
        {
            // The API takes pointers, and ref parameters cannot be passed as pointers directly, so
            // the values are copied into locals whose addresses are taken, then copied back
            // afterwards. address goes in with the caller's value, while the other three start at
            // 0.
            int add = address;
            int tov = 0;
            int totype = 0;
            int pjresult = 0;
            string r = zxAPI.GetResponseCommand(&add, &tov, &totype,&pjresult);
            address = add;
            toV = tov;
            toType = totype;
            pjResult = pjresult;
            return r;
        }

        /// <summary>
        /// 向指定叫号器发送消息。
        /// </summary>
        public override bool ny_SetNumber(int address, string pNumber,int bltime)
        {
            return zxAPI.setNumber((byte)address, pNumber, bltime);
        }

        /// <summary>
        /// 向指定叫号器发送消息。
        /// </summary>
        public override bool ny_setLoginInfo(int address, string info)
        {
            return zxAPI.setLoginInfo((byte)address, info);
        }

        /// <summary>
        /// 清除呼叫器历史号码。
        /// </summary>
        public override bool ny_ClearCallerHistoryRecord(int address)
        {
            // The byte cast trims the address to 0 to 255 before it widens back to int, matching
            // the byte addresses of the other calls.
            return zxAPI.CallPadClearHistoryRecord((byte)address);
        }

        public override bool ny_CallReponse(int address, string cmd)
        {
            return zxAPI.CallPadreponse((byte)address, cmd);
        }

        /// <summary>
        /// 发送呼叫器显示。
        /// </summary>
        public override bool ny_LCDLine1Send(int lcdAddress, string content)
        {
            return zxAPI.CallPad_LcdLine1Send((byte)lcdAddress, content);
        }

        /// <summary>
        /// apprise machine send star.
        /// </summary>
        public override bool ny_Apprisemachine_sendStar(int address, int star)
        {
            // Both address and star are truncated to a byte the same way.
            return zxAPI.Apprisemachine_sendStar((byte)address, (byte)star);
        }

        /// <summary>
        /// apprise machine send timeout.
        /// </summary>
        public override bool ny_Apprisemachine_sendApriseTimeout(int address, int timeout)
        {
            return zxAPI.Apprisemachine_sendApriseTimeout((byte)address, timeout);
        }

        /// <summary>
        /// apprise machine send welcome.
        /// </summary>
        public override bool ny_Apprisemachine_webcome(int address)
        {
            return zxAPI.Apprisemachine_welcome((byte)address);
        }

        /// <summary>
        /// apprise machine send apprise.
        /// </summary>
        public override bool ny_Apprisemachine_apprise(int address)
        {
            return zxAPI.Apprisemachine_apprise((byte)address);
        }

        public override bool ny_LED_SendContent(int ledAddress, int lineNo, string content, int algin, int rowlen)
        {
            // ledAddress is passed as an int, while alignment and row length go through
            // Convert.ToByte, which throws OverflowException for values outside 0 to 255 instead
            // of truncating as a cast does.
            return zxAPI.SendContent(ledAddress, lineNo, content, Convert.ToByte(algin), Convert.ToByte(rowlen));
        }

        /// <summary>
        /// LED显示。
        /// </summary>
        public override bool ny_LED_Show_Sendcontent(int ledAddress, int x, int y, int w, int h, string content)
        {
            // The LED address and all coordinates are passed as int without narrowing.
            return zxAPI.COMP_Led_SendContent(ledAddress, x, y, w, h, content);
        }
        #endregion end of public method define
    }
}
