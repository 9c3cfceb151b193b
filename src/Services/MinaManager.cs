/*
 * Runs a UDP listener with the Mina library that reads UTF-8 text lines, parses each line as a
 * JSON RequestModel and passes it, with its session, to the subscribers of RevMessageEvent.
 * AcceptorInit builds and binds the shared static acceptor, assigning a new one each time it runs,
 * and AcceptorClose unbinds and disposes it. Parse or handler failures are answered on the same
 * session with a ResponseModel whose Success is false and whose Msg holds the exception message.
 * Idle sessions and sessions that raise errors are closed at once.
 */
using Mina.Core.Filterchain;
using Mina.Core.Session;
using Mina.Filter.Codec;
using Mina.Filter.Codec.TextLine;
using Mina.Filter.Logging;
using Mina.Transport.Socket;
using Newtonsoft.Json;
using Queue.Helper;
using RendaDex.Media.Localization;
using RendaDex.Media.Model.DB;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace TelreBex.Services
{
    public static class MinaManager
    {
        /// <summary>
        /// 消息处理委托
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public delegate void MessageSendHander(RequestModel msg, IoSessionMessageEventArgs e);

        /// <summary>
        /// 消息接收事件 
        /// </summary>
        public static event MessageSendHander RevMessageEvent;
        /// <summary>
        /// 触发消息接收处理事件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="e"></param>
        private static void OnRevMessage(RequestModel request, IoSessionMessageEventArgs e)
        {
            // With no subscribers, a parsed request is logged and then dropped without any reply.
            if (RevMessageEvent != null)
            {
                // Subscribers run on the receive path, and an exception they throw reaches the
                // catch in acceptor_MessageReceived and becomes an error reply.
                RevMessageEvent(request, e);
            }
        }
        static AsyncDatagramAcceptor acceptor = null;
        /// <summary>
        /// 关闭
        /// </summary>
        public static void AcceptorClose()
        {
            try
            {
                // Calling Close with no acceptor, or a second time, does nothing. Errors from
                // Unbind or Dispose are swallowed, so if Unbind throws, the field stays set.
                if (acceptor == null)
                {
                    return;
                }
                acceptor.Unbind();
                acceptor.Dispose();
                acceptor = null;
            }            
            catch
            {
            }
            
        }
        /// <summary>
        /// 初始化acceptor
        /// </summary>
        public static bool AcceptorInit()
        {
            try
            {
                acceptor = new AsyncDatagramAcceptor();
                // The codec splits incoming UTF-8 data into text lines, so handlers receive each
                // line as a string message.
                acceptor.FilterChain.AddLast("codec",
                                             new ProtocolCodecFilter(new TextLineCodecFactory(Encoding.UTF8)));
                acceptor.FilterChain.AddLast("logger", new LoggingFilter());
                acceptor.SessionConfig.ReuseAddress = true;

                acceptor.ExceptionCaught += new EventHandler<IoSessionExceptionEventArgs>(acceptor_ExceptionCaught);
                acceptor.MessageReceived += new EventHandler<IoSessionMessageEventArgs>(acceptor_MessageReceived);
                acceptor.SessionIdle += new EventHandler<IoSessionIdleEventArgs>(acceptor_SessionIdle);
                acceptor.SessionOpened += new EventHandler<IoSessionEventArgs>(acceptor_SessionOpened);
                // Listens on every local interface at the port App.SoldeVik. A bind failure, such
                // as the port already being in use, is logged and reported as false.
                acceptor.Bind(new IPEndPoint(IPAddress.Any, App.SoldeVik));
            }
            catch (Exception e)
            {
                NTrace.LogError(App.AppName, e);
                return false;
            }
            return true;
        }

        static void acceptor_SessionOpened(object sender, IoSessionEventArgs e)
        {
            try
            { 
                Console.Write("SessionOpened");                
            }
            catch(Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        static void acceptor_SessionIdle(object sender, IoSessionIdleEventArgs e)
        {
            try
            {
                // Passing true closes the session at once instead of waiting for pending writes.
                e.Session.Close(true);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        static void acceptor_MessageReceived(object sender, IoSessionMessageEventArgs e)
        {
            try
            {
                // A null message is logged and ignored, with no reply to the sender.
                if (e.Message == null)
                {
                    NTrace.LogAppMessage(App.AppName, "接收到消息，但消息体为空。");
                    return;
                }
                // Input that is not valid JSON, or the literal null, which leaves req null so that
                // req.Cmd throws, ends in the catch below and gets an error response.
                RequestModel req = JsonConvert.DeserializeObject<RequestModel>(e.Message.ToString());
                NTrace.LogAppMessage(App.AppName, "接收到消息，解析消息内容=>{0}", req.Cmd);
                OnRevMessage(req, e);
            }
            catch (Exception ex)
            {
                ResponseModel resp = new ResponseModel();
                resp.Success = false;
                resp.Msg = ex.Message;
                resp.ResponseTime = DateTime.Now.ToString();
                // The error reply goes back through the same session and codec, so the client
                // receives it as one JSON text line.
                e.Session.Write(JsonConvert.SerializeObject(resp));
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        static void acceptor_ExceptionCaught(object sender, IoSessionExceptionEventArgs e)
        {
            try
            {
                e.Session.Close(true);
                NTrace.LogError(App.AppName, e.Exception);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }
    }

    /// <summary>
    /// Describes each incoming JSON line. Json.NET fills these properties from keys with the same
    /// names regardless of letter case, and Cmd is the value the receive log records.
    /// </summary>
    public class RequestModel
    {
        public string Address
        {
            get;
            set;
        }
        public string WinNumber
        {
            get;
            set;
        }
        public string Account
        {
            get;
            set;
        }
        public string Cmd
        {
            get;
            set;
        }
        public string Session
        {
            get;
            set;
        }
        public string RequestTime
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The error path here sets only Success, Msg and ResponseTime, so Data and Session stay null
    /// in that reply.
    /// </summary>
    public class ResponseModel
    {
        public bool Success
        {
            get;
            set;
        }
        public string Msg
        {
            get;
            set;
        }
        public object Data
        {
            get;
            set;
        }
        public string Session
        {
            get;
            set;
        }
        public string ResponseTime
        {
            get;
            set;
        }
    }    
}
