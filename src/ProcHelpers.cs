namespace TelreBex
{
    using System.Collections.Generic;

    /// <summary>
    /// A table of objects by key, safe across threads; Set adds or replaces.
    /// </summary>
    internal class KeyedTable<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> objs = new Dictionary<TKey, TValue>();

        public TValue Find(TKey key)
        {
            lock (objs)
            {
                TValue obj;
                return objs.TryGetValue(key, out obj) ? obj : default(TValue);
            }
        }

        public void Set(TKey key, TValue obj)
        {
            lock (objs)
            {
                objs[key] = obj;
            }
        }

        public void Remove(TKey key)
        {
            lock (objs)
            {
                objs.Remove(key);
            }
        }
    }

    /// <summary>
    /// The ProcessObj of each wireless keypad, by pad address.
    /// </summary>
    public static class PhysicalProcHelper
    {
        private static readonly KeyedTable<int, ProcessObj> objs = new KeyedTable<int, ProcessObj>();

        public static ProcessObj Find(int address)
        {
            return objs.Find(address);
        }

        /// <summary>
        /// Adds the object, or replaces the one of its address.
        /// </summary>
        public static void AddProcess(ProcessObj obj)
        {
            objs.Set(obj.CallAddress, obj);
        }

        public static void Remove(int address)
        {
            objs.Remove(address);
        }
    }

    /// <summary>
    /// The ProcessObj of each software keypad, by window number.
    /// </summary>
    public static class VirtualProcHelper
    {
        private static readonly KeyedTable<string, ProcessObj> objs = new KeyedTable<string, ProcessObj>();

        public static ProcessObj Find(string winNumber)
        {
            return objs.Find(winNumber);
        }

        /// <summary>
        /// Adds the object, or replaces the one of its window.
        /// </summary>
        public static void AddProcess(ProcessObj obj)
        {
            objs.Set(obj.WinNumber, obj);
        }

        public static void Remove(string winNumber)
        {
            objs.Remove(winNumber);
        }

        public static void Remove(ProcessObj obj)
        {
            objs.Remove(obj.WinNumber);
        }
    }
}
