// Stand-in for the Mina.NET library's session types (Mina.Core.Session), written for this project.
using System;
using System.Net;

namespace Mina.Core.Session
{
    /// <summary>
    /// One conversation with a remote endpoint; the acceptor that made it does the writing and closing.
    /// </summary>
    public class IoSession
    {
        private readonly Action<IoSession, object> write;
        private readonly Action<IoSession> close;

        internal IoSession(EndPoint remoteEndPoint, Action<IoSession, object> write, Action<IoSession> close)
        {
            RemoteEndPoint = remoteEndPoint;
            this.write = write;
            this.close = close;
        }

        internal EndPoint RemoteEndPoint { get; }

        /// <summary>Sends a message to the remote endpoint, encoded by the codec filter if there is one.</summary>
        public void Write(object message)
        {
            write(this, message ?? throw new ArgumentNullException("message"));
        }

        /// <summary>Forgets the session; a later datagram from the same endpoint opens a new one.</summary>
        public void Close(bool immediately)
        {
            close(this);
        }
    }

    /// <summary>
    /// Settings applied to the acceptor's socket when it is bound.
    /// </summary>
    public class IoSessionConfig
    {
        public bool ReuseAddress { get; set; }
    }

    /// <summary>
    /// Event data naming the session an event belongs to.
    /// </summary>
    public class IoSessionEventArgs : EventArgs
    {
        public IoSessionEventArgs(IoSession session)
        {
            Session = session;
        }

        public IoSession Session { get; }
    }

    /// <summary>
    /// Event data for a received message.
    /// </summary>
    public class IoSessionMessageEventArgs : IoSessionEventArgs
    {
        public IoSessionMessageEventArgs(IoSession session, object message) : base(session)
        {
            Message = message;
        }

        public object Message { get; }
    }

    /// <summary>
    /// Event data for an exception raised while handling a session.
    /// </summary>
    public class IoSessionExceptionEventArgs : IoSessionEventArgs
    {
        public IoSessionExceptionEventArgs(IoSession session, Exception exception) : base(session)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Event data for an idle session.
    /// </summary>
    public class IoSessionIdleEventArgs : IoSessionEventArgs
    {
        public IoSessionIdleEventArgs(IoSession session) : base(session)
        {
        }
    }
}
