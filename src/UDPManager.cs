/*
 * Sends text over UDP, either as a broadcast on App.UdpPort or to one IPv4 address, and can run
 * those sends on the thread pool. The broadcast and unicast sends retry on any exception, wait
 * App.UdpInterval between tries and log through NTrace, while the evaluator send tries once. The
 * _thread methods pack their arguments into an object array, and the object overload of SendMsg
 * picks the matching send by the array's length.
 */
namespace TelreBex
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;
    using Queue.Helper;

    public static class UDPManager
    {
        /// <summary>
        /// 发送本机广播。
        /// </summary>
        public static void SendMsg(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            // This is the retry budget. Every failed try subtracts 500, so starting from 5000 the
            // loop gives up after ten failures (5000, 4500 ... 500, then 0 hits the check) and
            // logs a timeout. The time this takes depends on App.UdpInterval.
            int time2Sleep = 5000;
            // The broadcast frame wraps the message as S...E, so "42" goes out as "S42E". ASCII
            // encoding turns any non-ASCII character into '?'.
            string sendMsg = string.Format("S{0}E",msg);
            Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(sendMsg);
            EndPoint localIpPoint = new IPEndPoint(IPAddress.Broadcast, App.UdpPort);
            while (true)
            {
                if (time2Sleep <= 0)
                {
                    NTrace.LogAppError(App.AppName, "send message timeout.{0}", msg);
                    break;
                }
                try
                {
                    // A new socket is opened for each try and disposed when that try ends, whether
                    // it succeeds or fails.
                    using (Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        socketSend.SendTimeout = 1000;
                        socketSend.ReceiveTimeout = 1000;
                        // Without the broadcast option, sending to the broadcast address raises a
                        // SocketException, which here would only use up the retries.
                        socketSend.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                        socketSend.SendTo(bytes, localIpPoint);
                        Thread.Sleep(1);
                        NTrace.LogAppMessage(App.AppName, "send msg success.");
                        break;
                    }
                }
                catch (SocketException)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.(SocketException)");
                }
                catch (ThreadAbortException)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.(ThreadAbortException)");
                }
                catch (Exception ex)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.({0})", ex.Message);
                }
            }
        }

        /// <summary>
        /// 发送指定的目的机器。
        /// </summary>
        public static void SendMsg(string IP, string msg)
        {
            SendMsg(IP, 0, msg);
        }

        /// <summary>
        /// 发送指定的目的机器。
        /// </summary>
        public static void SendMsg(string IP , int port ,string msg)
        {
            // Port 0 means the default port, and this is how the two-argument overload reaches
            // App.UdpPort.
            if (port == 0) port = App.UdpPort;
            if (string.IsNullOrEmpty(IP)) return;
            if (string.IsNullOrEmpty(msg)) return;
            int time2Sleep = 5000;
            // Unlike the broadcast, the text is sent raw, with no S...E frame, and is encoded as
            // GBK.
            byte[] bytes = System.Text.Encoding.GetEncoding("gbk").GetBytes(msg);
            // This parse sits outside the retry loop, so a malformed IP string throws to the
            // caller instead of being retried.
            EndPoint localIpPoint = new IPEndPoint(IPAddress.Parse(IP), port);
            while (true)
            {
                if (time2Sleep <= 0)
                {
                    NTrace.LogAppError(App.AppName, "send message timeout.{0}=>{1}", IP,msg);
                    break;
                }
                try
                {
                    using (Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        socketSend.SendTimeout = 1000;
                        socketSend.ReceiveTimeout = 1000;
                        socketSend.SendTo(bytes, localIpPoint);
                        break;
                    }
                }
                catch (SocketException)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.(SocketException)");
                }
                catch (ThreadAbortException)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.(ThreadAbortException)");
                }
                catch (Exception ex)
                {
                    time2Sleep -= 500;
                    Application.DoEvents();
                    Thread.Sleep(App.UdpInterval);
                    NTrace.LogAppMessage(App.AppName, "send msg fail.({0})", ex.Message);
                }
            }
        }

        /// <summary>
        /// 向评价器发送消息。
        /// </summary>
        public static void SendMsgToEvaluating(string IP, int port, string msg)
        {
            if (string.IsNullOrEmpty(IP)) return;
            if (string.IsNullOrEmpty(msg)) return;
            // There is only one try: a failure is logged after the App.UdpInterval wait and the
            // method returns. The text is encoded as GB2312, and the port is used as given, with
            // no 0 default.
            byte[] bytes = System.Text.Encoding.GetEncoding("gb2312").GetBytes(msg);
            EndPoint localIpPoint = new IPEndPoint(IPAddress.Parse(IP), port);
            try
            {
                using (Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socketSend.SendTimeout = 1000;
                    socketSend.ReceiveTimeout = 1000;
                    socketSend.SendTo(bytes, localIpPoint);
                }
            }
            catch (SocketException)
            {
                Application.DoEvents();
                Thread.Sleep(App.UdpInterval);
                NTrace.LogAppMessage(App.AppName, "send msg fail.(SocketException)");
            }
            catch (ThreadAbortException)
            {
                Application.DoEvents();
                Thread.Sleep(App.UdpInterval);
                NTrace.LogAppMessage(App.AppName, "send msg fail.(ThreadAbortException)");
            }
            catch (Exception ex)
            {
                Application.DoEvents();
                Thread.Sleep(App.UdpInterval);
                NTrace.LogAppMessage(App.AppName, "send msg fail.({0})", ex.Message);
            }
        }

        #region thread_sender

        /// <summary>
        /// 线程发送。
        /// </summary>
        public static void SendMsg(object args)
        {
             // args must be an object[]. One element goes to the broadcast send, two go to (IP,
             // msg) on the default port, three to (IP, port, msg), and other lengths throw ExSys.
             object[] obj = (object[])args;
             if (obj.Length == 1)
             {
                 SendMsg((string)obj[0]);
             }
             else if (obj.Length == 2)
             {
                 SendMsg((string)obj[0], (string)obj[1]);
             }
             else if (obj.Length == 3)
             {
                 // The port arrives as a string. "0" selects App.UdpPort, and text that is not a
                 // number makes int.Parse throw on the pool thread.
                 SendMsg((string)obj[0], int.Parse((string)obj[1]), (string)obj[2]);
             }
             else
             {
                 throw new ExSys("Unknow your parameter.");
             }
        }

        /// <summary>
        /// 线程发送。
        /// </summary>
        public static void SendMsg_thread(string IP, string port, string msg)
        {
            try
            {
                object obj = new object[] { IP, port, msg };
                // The WaitCallback binds to the object overload of SendMsg. This call only queues
                // the work and returns at once, so the try covers the queueing, not the send that
                // runs later.
                ThreadPool.QueueUserWorkItem(new WaitCallback(SendMsg), obj);
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// 线程发送。
        /// </summary>
        public static void SendMsg_thread(string IP, string msg)
        {
            try
            {
                object obj = new object[] { IP, msg };
                // Two elements route to SendMsg(IP, msg) and so to the default port.
                ThreadPool.QueueUserWorkItem(new WaitCallback(SendMsg), obj);
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// 线程发送。
        /// </summary>
        public static void SendMsg_thread(string msg)
        {
            try
            {
                object obj = new object[] { msg };
                // A single element routes to the broadcast send, which returns without sending if
                // msg is null or empty.
                ThreadPool.QueueUserWorkItem(new WaitCallback(SendMsg), obj);
            }
            catch (ThreadAbortException)
            {
            }
        } 
        #endregion 
    }
}
