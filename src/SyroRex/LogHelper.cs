namespace SyroRex
{
    /// <summary>
    /// The NLog logger of the engine calls.
    /// </summary>
    public static class LogHelper
    {
        public static readonly NLog.Logger Log = NLog.LogManager.GetLogger("SyroRex");
    }
}
