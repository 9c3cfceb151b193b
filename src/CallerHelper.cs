namespace TelreBex
{
    using Queue.Engine.API;

    /// <summary>
    /// A wireless keypad and the user logged in on it.
    /// </summary>
    public class CallerObj
    {
        public CallerObj(int address)
            : this(address, false)
        {
        }

        public CallerObj(int address, bool hasLogin)
        {
            Address = address;
            HasLogin = hasLogin;
        }

        public int Address { get; set; }
        public bool HasLogin { get; set; }
        public queueuser User { get; set; }
    }

    /// <summary>
    /// The known keypads, and which of them had their history cleared.
    /// </summary>
    public static class CallerHelper
    {
        private static readonly KeyedTable<int, CallerObj> callers = new KeyedTable<int, CallerObj>();
        private static readonly KeyedTable<int, bool> cleared = new KeyedTable<int, bool>();

        public static CallerObj Find(int address)
        {
            return callers.Find(address);
        }

        /// <summary>
        /// Adds the keypad, or replaces the one of its address.
        /// </summary>
        public static void AddCaller(CallerObj obj)
        {
            callers.Set(obj.Address, obj);
        }

        /// <summary>
        /// Whether the history of this keypad has been cleared.
        /// </summary>
        public static bool ClearCall_FindClear(int address)
        {
            return cleared.Find(address);
        }

        public static void ClearCall_IfExistsAdd(int address, bool isCleared)
        {
            cleared.Set(address, isCleared);
        }
    }
}
