// Stand-in for the Mina.NET library's text line codec (Mina.Filter.Codec.TextLine), written for this project.
using System;
using System.Collections.Generic;
using System.Text;

namespace Mina.Filter.Codec.TextLine
{
    /// <summary>
    /// Codec for text lines: a datagram is split into lines ending in \r\n or \n (empty lines are
    /// dropped), and each written message is sent as its text plus \n.
    /// </summary>
    public class TextLineCodecFactory : ProtocolCodecFactory
    {
        private static readonly string[] LineEnds = { "\r\n", "\n" };
        private readonly Encoding encoding;

        public TextLineCodecFactory(Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            this.encoding = encoding;
        }

        internal override IEnumerable<object> Decode(byte[] data, int count)
        {
            return encoding.GetString(data, 0, count).Split(LineEnds, StringSplitOptions.RemoveEmptyEntries);
        }

        internal override byte[] Encode(object message)
        {
            return encoding.GetBytes(message.ToString() + "\n");
        }
    }
}
