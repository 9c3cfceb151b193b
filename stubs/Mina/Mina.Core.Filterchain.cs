// Stand-in for the Mina.NET library's filter chain (Mina.Core.Filterchain), written for this project.
using System.Collections.Generic;
using Mina.Core.Session;

namespace Mina.Core.Filterchain
{
    /// <summary>
    /// Base type of the filters an acceptor passes messages through; the hooks do nothing by default.
    /// </summary>
    public abstract class IoFilter
    {
        internal virtual void MessageReceived(IoSession session, object message)
        {
        }

        internal virtual void MessageSent(IoSession session, object message)
        {
        }
    }

    /// <summary>
    /// Ordered list of filters. Names are accepted but not used; fill it before Bind.
    /// </summary>
    public class IoFilterChain
    {
        internal readonly List<IoFilter> Filters = new List<IoFilter>();

        public void AddLast(string name, IoFilter filter)
        {
            Filters.Add(filter);
        }
    }
}
