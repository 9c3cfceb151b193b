// Stand-in for the Mina.NET library's UDP acceptor (Mina.Transport.Socket), written for this project.
namespace Mina.Transport.Socket
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Mina.Core.Filterchain;
    using Mina.Core.Session;
    using Mina.Filter.Codec;

    /// <summary>
    /// UDP acceptor: one socket, one background receive thread and one session per remote endpoint.
    /// Events are raised on the receive thread.
    /// </summary>
    public class AsyncDatagramAcceptor : IDisposable
    {
        private readonly ConcurrentDictionary<EndPoint, IoSession> sessions = new ConcurrentDictionary<EndPoint, IoSession>();
        private readonly object bindLock = new object();
        private volatile Socket socket;
        private Thread receiveThread;

        public IoFilterChain FilterChain { get; } = new IoFilterChain();

        public IoSessionConfig SessionConfig { get; } = new IoSessionConfig();

        public event EventHandler<IoSessionExceptionEventArgs> ExceptionCaught;
        public event EventHandler<IoSessionMessageEventArgs> MessageReceived;
        public event EventHandler<IoSessionEventArgs> SessionOpened;

        /// <summary>Never raised: UDP sessions here are never idle-checked.</summary>
        public event EventHandler<IoSessionIdleEventArgs> SessionIdle
        {
            add { }
            remove { }
        }

        /// <summary>Binds a UDP socket and starts receiving; a taken port throws the SocketException.</summary>
        public void Bind(EndPoint localEP)
        {
            lock (bindLock)
            {
                if (socket != null)
                {
                    throw new InvalidOperationException("The acceptor is already bound.");
                }
                Socket s = new Socket(localEP.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    if (SessionConfig.ReuseAddress)
                    {
                        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    }
                    s.Bind(localEP);
                }
                catch
                {
                    s.Close();
                    throw;
                }
                socket = s;
                receiveThread = new Thread(() => ReceiveLoop(s));
                receiveThread.IsBackground = true;
                receiveThread.Name = "Mina UDP receive";
                receiveThread.Start();
            }
        }

        /// <summary>Closes the socket, ends the receive thread and forgets all sessions.</summary>
        public void Unbind()
        {
            Thread thread;
            lock (bindLock)
            {
                if (socket == null)
                {
                    return;
                }
                socket.Close();
                socket = null;
                thread = receiveThread;
                receiveThread = null;
            }
            sessions.Clear();
            if (thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
        }

        public void Dispose()
        {
            Unbind();
        }

        private void ReceiveLoop(Socket s)
        {
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint remote = new IPEndPoint(s.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int count;
                try
                {
                    count = s.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException ex)
                {
                    // Windows reports an earlier send to a closed port this way; keep receiving.
                    if (ex.SocketErrorCode == SocketError.ConnectionReset && socket == s)
                    {
                        continue;
                    }
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (socket != s)
                {
                    return;
                }
                Dispatch(GetSession(remote), buffer, count);
            }
        }

        private IoSession GetSession(EndPoint remote)
        {
            IoSession session;
            if (sessions.TryGetValue(remote, out session))
            {
                return session;
            }
            session = new IoSession(remote, Send, CloseSession);
            if (!sessions.TryAdd(remote, session))
            {
                return sessions[remote];
            }
            Raise(session, () => SessionOpened?.Invoke(this, new IoSessionEventArgs(session)));
            return session;
        }

        private void Dispatch(IoSession session, byte[] data, int count)
        {
            ProtocolCodecFactory codec = FindCodec();
            IEnumerable<object> messages = codec != null ? codec.Decode(data, count) : new object[] { data.Take(count).ToArray() };
            foreach (object message in messages)
            {
                Raise(session, () =>
                {
                    // Every filter is called in list order and the event is then raised whatever a
                    // filter does, unlike Mina.NET, where each filter passes the message on to the
                    // next one itself and can hold it back.
                    foreach (IoFilter filter in FilterChain.Filters)
                    {
                        filter.MessageReceived(session, message);
                    }
                    MessageReceived?.Invoke(this, new IoSessionMessageEventArgs(session, message));
                });
            }
        }

        // Runs a handler; its exception goes to ExceptionCaught, whose own exceptions are swallowed.
        private void Raise(IoSession session, Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                try
                {
                    ExceptionCaught?.Invoke(this, new IoSessionExceptionEventArgs(session, ex));
                }
                catch
                {
                }
            }
        }

        private void Send(IoSession session, object message)
        {
            ProtocolCodecFactory codec = FindCodec();
            byte[] bytes = codec != null ? codec.Encode(message) : message as byte[];
            if (bytes == null)
            {
                throw new ArgumentException("Without a codec filter only byte[] messages can be written.", "message");
            }
            Socket s = socket;
            if (s == null)
            {
                throw new InvalidOperationException("The acceptor is not bound.");
            }
            s.SendTo(bytes, session.RemoteEndPoint);
            foreach (IoFilter filter in FilterChain.Filters)
            {
                filter.MessageSent(session, message);
            }
        }

        private void CloseSession(IoSession session)
        {
            // Removes the entry only while it still holds this session, not a newer one.
            ((ICollection<KeyValuePair<EndPoint, IoSession>>)sessions).Remove(
                new KeyValuePair<EndPoint, IoSession>(session.RemoteEndPoint, session));
        }

        private ProtocolCodecFactory FindCodec()
        {
            return FilterChain.Filters.OfType<ProtocolCodecFilter>().Select(f => f.Factory).FirstOrDefault();
        }
    }
}
