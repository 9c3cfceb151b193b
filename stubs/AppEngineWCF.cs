// Stand-in for the queue engine server (its WCF client, AppEngineWCF), written for this project.
// One in-memory store, shared by every instance, is loaded once from engine.json beside the program;
// every answer is computed from that store, and every write is printed to standard output as
// "[engine] ...". Nothing is saved back to the file.
namespace Queue.Engine.API
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;
    using Queue.Helper;

    /// <summary>
    /// The tables of the engine, as engine.json holds them.
    /// </summary>
    public class EngineStore
    {
        public List<queueconfig> queueconfig = new List<queueconfig>();
        public List<queueservertype> queueservertype = new List<queueservertype>();
        public List<queuewin> queuewin = new List<queuewin>();
        public List<queuewin2servertype> queuewin2servertype = new List<queuewin2servertype>();
        public List<queueuser> queueuser = new List<queueuser>();
        public List<queuewin2user> queuewin2user = new List<queuewin2user>();
        public List<queuerecord> queuerecord = new List<queuerecord>();
        public List<queuerecordhis> queuerecordhis = new List<queuerecordhis>();
        public List<queuetransferrecord> queuetransferrecord = new List<queuetransferrecord>();
    }

    /// <summary>
    /// A connection to the engine; each call reads or writes the shared store.
    /// </summary>
    public class AppEngineWCF : IDisposable
    {
        private static readonly object lck = new object();
        private static EngineStore store;

        /// <summary>
        /// Replaces the store with the tables of the file.
        /// </summary>
        public static void Load(string file)
        {
            lock (lck)
            {
                store = JsonConvert.DeserializeObject<EngineStore>(File.ReadAllText(file));
            }
        }

        private static EngineStore Store
        {
            get
            {
                if (store == null) Load(Path.Combine(FileHelper.AssemblyFolder, "engine.json"));
                return store;
            }
        }

        public void Dispose()
        {
        }

        #region reads

        public List<queueconfig> GetqueueconfigsByFlag(string flag)
        {
            return Read(s => s.queueconfig.Where(c => c.Flag == flag));
        }

        public List<queueservertype> Getqueueservertypes()
        {
            return Read(s => s.queueservertype);
        }

        public List<queueservertype> QueueServerTypeService_GetByPlayerID(string playerID)
        {
            return Read(s => s.queueservertype.Where(t => t.PlayerID == playerID));
        }

        public queueservertype GetqueueservertypeByTypeID(string typeID)
        {
            return Read(s => s.queueservertype.Where(t => t.TypeID == typeID)).FirstOrDefault();
        }

        public List<queuewin> Getqueuewins()
        {
            return Read(s => s.queuewin);
        }

        public queuewin GetqueuewinByWinID(string winID)
        {
            return Read(s => s.queuewin.Where(w => w.WinID == winID)).FirstOrDefault();
        }

        public queuewin TryGetqueuewinByWinNumber(string winNumber)
        {
            return Read(s => s.queuewin.Where(w => w.WinNumber == winNumber)).FirstOrDefault();
        }

        public queuerecordhis QueueRecordHisService_TryGetQueueRecordHisByQueue(string queue)
        {
            return Read(s => s.queuerecordhis.Where(h => h.Queue == queue)).LastOrDefault();
        }

        public SearchModel<queuewin2servertype> Searchqueuewin2servertype(Search_queuewin2servertype args)
        {
            return Search(args.Info, s => s.queuewin2servertype.Where(w => InList(args.TypeID, w.TypeID)));
        }

        public SearchModel<queueuser> Searchqueueuser(Search_queueuser args)
        {
            return Search(args.Info, s => s.queueuser.Where(u => InList(args.UserID, u.UserID)));
        }

        public SearchModel<queuewin2user> Searchqueuewin2user(Search_queuewin2user args)
        {
            return Search(args.Info, s => s.queuewin2user.Where(w => InList(args.WinID, w.WinID)));
        }

        public SearchModel<queuerecord> Searchqueuerecord(Search_queuerecord args)
        {
            return Search(args.Info, s => s.queuerecord.Where(r => InList(args.TypeID, r.TypeID)
                && (string.IsNullOrEmpty(args.Queue) || r.Queue == args.Queue)
                && (args.IsCallFrom == null || r.IsCall >= args.IsCallFrom)
                && (args.IsCallTo == null || r.IsCall <= args.IsCallTo)));
        }

        /// <summary>
        /// The first n waiting tickets of the window: those kept for it, and those kept for no
        /// window whose type it serves; the highest QueueLevel first, then the oldest.
        /// </summary>
        public List<queuerecord> QueueRecordService_GetTop(string winNumber, int n)
        {
            return Read(s => Waiting(s, winNumber).OrderByDescending(r => r.QueueLevel).ThenBy(r => r.CreateTime).Take(n));
        }

        public int QueueRecordService_GetWaitPersionByWinNumber(string winNumber)
        {
            lock (lck)
            {
                return Waiting(Store, winNumber).Count();
            }
        }

        #endregion

        #region writes

        public void UpdatequeuerecordByID(queuerecord r)
        {
            Write("update queuerecord " + r.Queue, s => Replace(s.queuerecord, r, x => x.ID == r.ID, false));
        }

        public void DeletequeuerecordByID(string id)
        {
            Write("delete queuerecord " + id, s => s.queuerecord.RemoveAll(x => x.ID == id));
        }

        public void Insertqueuerecordhis(queuerecordhis h)
        {
            Write("insert queuerecordhis " + h.Queue, s => s.queuerecordhis.Add(Copy<queuerecordhis>(h)));
        }

        public void SavequeuerecordhisByID(queuerecordhis h)
        {
            Write(string.Format("save queuerecordhis {0} calls={1} processed={2} finish={3} score={4}", h.Queue, h.N1, h.IsProcessed, h.IsFinish, h.Sorce),
                s => Replace(s.queuerecordhis, h, x => x.ID == h.ID, true));
        }

        public void Insertqueuetransferrecord(queuetransferrecord t)
        {
            Write(string.Format("insert queuetransferrecord {0} type={1}", t.C1, t.RecordType), s => s.queuetransferrecord.Add(Copy<queuetransferrecord>(t)));
        }

        public void UpdatequeueuserByUserID(queueuser u)
        {
            Write(string.Format("update queueuser {0} N1={1}", u.Account, u.N1), s => Replace(s.queueuser, u, x => x.UserID == u.UserID, false));
        }

        /// <summary>
        /// Puts the called ticket back into the waiting queue, under a new ID, for the window of
        /// that number (toType 1) or name (toType 2). False when the ticket or window is unknown.
        /// </summary>
        public bool QueueRecordService_Transfer(string recordHisID, int toType, string toValue)
        {
            lock (lck)
            {
                queuerecordhis h = Store.queuerecordhis.LastOrDefault(x => x.ID == recordHisID);
                queuewin win = Store.queuewin.FirstOrDefault(w => toType == 1 ? w.WinNumber == toValue : toType == 2 && w.WinName == toValue);
                if (h == null || win == null) return false;
                queuerecord r = Copy<queuerecord>(h);
                r.ID = IDHelper.NewID().ToString();
                r.IsCall = 0;
                r.N1 = 0;
                r.WinNumber = win.WinNumber;
                Store.queuerecord.Add(r);
                Console.WriteLine("[engine] transfer {0} to window {1}", h.Queue, win.WinNumber);
                return true;
            }
        }

        #endregion

        #region store helpers

        private static IEnumerable<queuerecord> Waiting(EngineStore s, string winNumber)
        {
            queuewin win = s.queuewin.FirstOrDefault(w => w.WinNumber == winNumber);
            if (win == null) return Enumerable.Empty<queuerecord>();
            List<string> types = s.queuewin2servertype.Where(w => w.WinID == win.WinID).Select(w => w.TypeID).ToList();
            return s.queuerecord.Where(r => r.IsCall == 0 && (string.IsNullOrWhiteSpace(r.WinNumber)
                ? types.Contains(r.TypeID)
                : r.WinNumber.Trim().ToLower() == winNumber.Trim().ToLower()));
        }

        /// <summary>
        /// True when the "id,id" list is empty or holds the value.
        /// </summary>
        private static bool InList(string list, string value)
        {
            return string.IsNullOrEmpty(list) || list.Split(',').Contains(value);
        }

        private static List<T> Read<T>(Func<EngineStore, IEnumerable<T>> query)
        {
            lock (lck)
            {
                return query(Store).Select(x => Copy<T>(x)).ToList();
            }
        }

        private static void Write(string what, Action<EngineStore> action)
        {
            lock (lck)
            {
                action(Store);
                Console.WriteLine("[engine] " + what);
            }
        }

        private static void Replace<T>(List<T> table, T obj, Predicate<T> match, bool insert)
        {
            int i = table.FindIndex(match);
            if (i >= 0) table[i] = Copy<T>(obj);
            else if (insert) table.Add(Copy<T>(obj));
        }

        /// <summary>
        /// Filters, orders by "column [asc|desc], ..." (property names), and cuts out the page.
        /// </summary>
        private static SearchModel<T> Search<T>(SearchInfo info, Func<EngineStore, IEnumerable<T>> query)
        {
            List<T> all = Read(query);
            IOrderedEnumerable<T> ordered = null;
            foreach (string part in (info.OrderBy ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = part.Trim().Split(' ');
                PropertyInfo p = typeof(T).GetProperty(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) continue;
                bool desc = words.Length > 1 && words[words.Length - 1].ToLower() == "desc";
                Func<T, object> key = x => p.GetValue(x);
                ordered = ordered == null
                    ? (desc ? all.OrderByDescending(key) : all.OrderBy(key))
                    : (desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            IEnumerable<T> rows = ordered ?? (IEnumerable<T>)all;
            if (info.PageSize > 0) rows = rows.Skip(info.PageIndex * info.PageSize).Take(info.PageSize);
            return new SearchModel<T> { Objs = rows.ToList(), Total = all.Count };
        }

        /// <summary>
        /// A new T holding the same-named properties of the object.
        /// </summary>
        private static T Copy<T>(object obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        #endregion
    }
}
