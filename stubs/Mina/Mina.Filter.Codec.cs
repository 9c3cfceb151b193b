// Stand-in for the Mina.NET library's codec filter (Mina.Filter.Codec), written for this project.
using System;
using System.Collections.Generic;
using Mina.Core.Filterchain;

namespace Mina.Filter.Codec
{
    /// <summary>
    /// Turns datagram bytes into messages and messages into datagram bytes.
    /// </summary>
    public abstract class ProtocolCodecFactory
    {
        internal abstract IEnumerable<object> Decode(byte[] data, int count);

        internal abstract byte[] Encode(object message);
    }

    /// <summary>
    /// Filter that makes the acceptor decode and encode messages with the given codec factory.
    /// </summary>
    public class ProtocolCodecFilter : IoFilter
    {
        public ProtocolCodecFilter(ProtocolCodecFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            Factory = factory;
        }

        internal ProtocolCodecFactory Factory { get; private set; }
    }
}
