// Stand-in for the Mina.NET library's logging filter (Mina.Filter.Logging), written for this project.
using System;
using System.Diagnostics;
using Mina.Core.Filterchain;
using Mina.Core.Session;

namespace Mina.Filter.Logging
{
    /// <summary>
    /// Filter that writes every received and sent message to System.Diagnostics.Trace.
    /// </summary>
    public class LoggingFilter : IoFilter
    {
        internal override void MessageReceived(IoSession session, object message)
        {
            Trace.WriteLine("RECEIVED from " + session.RemoteEndPoint + ": " + Describe(message));
        }

        internal override void MessageSent(IoSession session, object message)
        {
            Trace.WriteLine("SENT to " + session.RemoteEndPoint + ": " + Describe(message));
        }

        private static string Describe(object message)
        {
            byte[] bytes = message as byte[];
            return bytes != null ? BitConverter.ToString(bytes) : Convert.ToString(message);
        }
    }
}
