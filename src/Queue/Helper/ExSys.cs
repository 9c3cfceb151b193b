namespace Queue.Helper
{
    using System;

    /// <summary>
    /// A system error whose message is the formatted text.
    /// </summary>
    public class ExSys : Exception
    {
        public ExSys(string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(format, args))
        {
        }
    }
}
