/*
 * Caches queue setup data in static lists and wraps the queue-record operations that move a ticket
 * from waiting to called, processed, rated and finished. The setup data covers service types,
 * windows, window-to-type links, users and window-to-user links, and each list is loaded lazily
 * through an AppEngineWCF connection. The loaders chain: window-type links are searched by the IDs
 * of all cached service types, window-user links by all cached window IDs, and users by the user
 * IDs in those links. A cached list is kept only when it has entries, so an empty result is
 * fetched again on the next call. A waiting queuerecord is marked called under a shared lock,
 * turned into a queuerecordhis row by DB_Move2His, and the call, recall, processed, rating and
 * finish updates each save that row and append a queuetransferrecord on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Queue.Helper;
using Queue.Engine.API;
using Queue.Helper.Enum;
using SyroRex;
using RendaDex.Media.Localization;

namespace TelreBex
{
    public static class DBManager
    {
        /// <summary>
        /// Page size for every bulk search, so one page of up to 50000 rows is read and nothing
        /// past it is fetched.
        /// </summary>
        private static int MaxRecord = 50000;
        private static List<queueservertype> AllServerTypes = new List<queueservertype>();
        private static List<queuewin> AllWins = new List<queuewin>();
        private static List<queuewin2servertype> AllWin2Types = new List<queuewin2servertype>();
        private static List<queueuser> AllUsers = new List<queueuser>();
        private static List<queuewin2user> AllWin2Users = new List<queuewin2user>();
        /// <summary>
        /// Shared by DB_GetTop and DB_TryGetTop so that, within this process, reading a waiting
        /// record and marking it called happen as one step and two callers cannot take the same
        /// record.
        /// </summary>
        private static object lockGetTop = new object();

        /// <summary>
        /// Empties the lists in place, so callers still holding a list returned by a Get* method
        /// also see it empty; the next Get* call reloads from the service.
        /// </summary>
        public static void ClearAllObjs()
        {
            AllServerTypes.Clear();
            AllServerTypes.Clear();
            AllWins.Clear();
            AllWin2Types.Clear();
            AllUsers.Clear();
            AllWin2Users.Clear();
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, so changes made by callers land in
        /// the cache; DB_GetCurrentWins relies on this when it appends windows.
        /// </summary>
        public static List<queueservertype> GetAllServerTypes()
        {
            if (AllServerTypes.Count > 0)
            {
                return AllServerTypes;
            }
            AllServerTypes = DB_GetAllServerType();
            return AllServerTypes;
        }

        public static List<queuewin> GetAllWins()
        {
            if (AllWins.Count > 0)
            {
                return AllWins;
            }
            AllWins = DB_GetAllWin();
            return AllWins;
        }

        public static List<queuewin2servertype> GetAllWin2Types()
        {
            if (AllWin2Types.Count > 0)
            {
                return AllWin2Types;
            }
            AllWin2Types = DB_GetAllWin2ServerType();
            return AllWin2Types;
        }

        public static List<queueuser> GetAllUsers()
        {
            if (AllUsers.Count > 0)
            {
                return AllUsers;
            }
            AllUsers = DB_GetAllUser();
            return AllUsers;
        }

        public static List<queuewin2user> GetAllWin2Users()
        {
            if (AllWin2Users.Count > 0)
            {
                return AllWin2Users;
            }
            AllWin2Users = DB_GetAllWin2User();
            return AllWin2Users;
        }

        /// <summary>
        /// Queries service types by App.ServerID as a string; the result is returned directly and
        /// is not stored in any cache.
        /// </summary>
        public static List<queueservertype> DB_GetAllServerTypeByServerID()
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.QueueServerTypeService_GetByPlayerID(App.ServerID.ToString());
            }
        }

        public static List<queueservertype> DB_GetAllServerType()
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.Getqueueservertypes();
            }
        }

        /// <summary>
        /// Joins the TypeIDs of the cached service types into a comma list, e.g. types "A" and "B"
        /// give ",A,B", and the leading comma is then cut to "A,B". Loading these links can
        /// therefore load the service types first.
        /// </summary>
        public static List<queuewin2servertype> DB_GetAllWin2ServerType()
        {
            string typeIds = "";
            foreach (queueservertype st in GetAllServerTypes())
            {
                typeIds = typeIds + "," + st.TypeID;
            }
            if (typeIds.Length > 1)
            {
                typeIds = typeIds.Substring(1);
            }
            Search_queuewin2servertype args = new Search_queuewin2servertype();
            args.Info.PageIndex = 0;
            args.Info.PageSize = MaxRecord;
            args.TypeID = typeIds;
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.Searchqueuewin2servertype(args).Objs;
            }
        }

        public static List<queuewin> DB_GetAllWin()
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.Getqueuewins();
            }
        }

        /// <summary>
        /// Limits users to those named in the window-user links, so this call can load windows and
        /// then links before the user search runs.
        /// </summary>
        public static List<queueuser> DB_GetAllUser()
        {
            string userIds = "";
            foreach (queuewin2user st in GetAllWin2Users())
            {
                userIds = userIds + "," + st.UserID;
            }
            if (userIds.Length > 1)
            {
                userIds = userIds.Substring(1);
            }


            Search_queueuser args = new Search_queueuser();
            args.Info.PageIndex = 0;
            args.Info.PageSize = MaxRecord;
            args.UserID = userIds;
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.Searchqueueuser(args).Objs;
            }
        }

        /// <summary>
        /// Builds the comma list of WinIDs from the cached windows in the same way, e.g. "W1,W2",
        /// and searches the links for those windows.
        /// </summary>
        public static List<queuewin2user> DB_GetAllWin2User()
        {
            string winIds = "";
            foreach (queuewin st in GetAllWins())
            {
                winIds = winIds + "," + st.WinID;
            }
            if (winIds.Length > 1)
            {
                winIds = winIds.Substring(1);
            }


            Search_queuewin2user args = new Search_queuewin2user();
            args.Info.PageIndex = 0;
            args.Info.PageSize = MaxRecord;
            args.WinID = winIds;
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.Searchqueuewin2user(args).Objs;
            }
        }

        /// <summary>
        /// 获取所有可用登录用户
        /// </summary>
        public static List<queueuser> DB_GetCurrentWinForLoginUsers(bool needLogin)
        {
            // Returns the cached users when there are any. Otherwise each later GetAllUsers or
            // GetAllWin2Users call sees an empty cache and queries the service again.
            if (GetAllUsers().Count > 0)
            {
                return GetAllUsers();
            }

            // Throws only when needLogin is true and either the links or the users are still
            // empty; with needLogin false the possibly empty list is returned.
            if (GetAllWin2Users().Count == 0 || GetAllUsers().Count == 0)
            {
                if (needLogin)
                {
                    throw new ExSys(LocalizationManager.Get("canbeused"));
                }
            }
            else
            {
                return GetAllUsers();
            }
            return GetAllUsers();
        }

        /// <summary>
        /// Matches Account with case-sensitive string equality and returns the first match, or null
        /// when no users load or none match.
        /// </summary>
        public static queueuser GetUserByAccount(string account)
        {
            if (GetAllUsers().Count > 0)
            {
                List<queueuser> us = GetAllUsers().Where(t => t.Account == account).ToList();
                return us.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// 获取指定窗口的指定用户
        /// </summary>
        public static queueuser GetUserByWin(queuewin win, string account, string pwd, bool needLogin)
        {
            // Called first so that, with needLogin set, a setup that has no usable users throws
            // before any credentials are checked.
            List<queueuser> toReturn = DB_GetCurrentWinForLoginUsers(needLogin);

            List<queuewin2user> w2us;

            if (GetAllWin2Users().Count > 0)
            {
                // Throws ExSys with an empty message when the window has no linked users; a window
                // with links but no matching user returns null instead.
                w2us = GetAllWin2Users().Where(o => o.WinID == win.WinID).ToList();
                if (w2us.Count < 1)
                {
                    throw new ExSys("");
                }
                foreach (queuewin2user tmpA in w2us)
                {
                    // A user matches only when it is linked to this window and both Account and
                    // Password are exactly equal; the first matching link wins.
                    queueuser u = GetAllUsers().FirstOrDefault(t => t.UserID == tmpA.UserID && t.Account == account && t.Password == pwd);
                    if (u != null)
                    {
                        return u;
                    }
                }
                return null;
            }
            else
            {
                if (toReturn.Count > 0)
                {
                    w2us = GetAllWin2Users().Where(o => o.WinID == win.WinID).ToList();
                    if (w2us.Count < 1)
                    {
                        throw new ExSys("");
                    }
                    foreach (queuewin2user tmpA in w2us)
                    {
                        queueuser u = toReturn.FirstOrDefault(t => t.UserID == tmpA.UserID && t.Account == account && t.Password == pwd);
                        if (u != null)
                        {
                            return u;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获取所有窗口
        /// </summary>
        /// <returns></returns>
        public static List<queuewin> DB_GetCurrentWins(List<queueservertype> qts)
        {
            // When windows are already cached they are returned as they are; otherwise each window
            // linked to a service type is fetched by WinID.
            if (GetAllWins().Count > 0)
            {
                return GetAllWins();
            }
            else
            {
                List<queuewin> wins = new List<queuewin>();

                using (AppEngineWCF ae = App.NewAE)
                {
                    foreach (queuewin2servertype tmp in GetAllWin2Types())
                    {
                        queuewin tmpWin = ae.GetqueuewinByWinID(tmp.WinID);
                        // Keeps the first window seen for each WinNumber, so two links to windows
                        // with the same number add that window only once.
                        queuewin w = wins.FirstOrDefault(o => o.WinNumber == tmpWin.WinNumber);
                        if (w == null)
                        {
                            wins.Add(tmpWin);
                        }
                    }
                }

                if (wins.Count > 0)
                {
                    // The cache is empty here, so GetAllWins queries the service again, and the
                    // fetched windows are appended to whatever list that call returns and caches.
                    GetAllWins().AddRange(wins);
                }

                return wins;
            }
        }

        public static queuewin DB_GetWinByWinNumber(string winNumber)
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.TryGetqueuewinByWinNumber(winNumber);
            }
        }

#region 修改叫号策略
        /// <summary>
        /// Asks the service for the single top record for this window number. When exactly one
        /// comes back, IsCall is set to 1 and saved before it is returned; any other count returns
        /// null.
        /// </summary>
        public static queuerecord DB_GetTop(string winNumber)
        {
            lock (lockGetTop)
            {
                using (AppEngineWCF ae = App.NewAE)
                {
                    List<queuerecord> r = ae.QueueRecordService_GetTop(winNumber, 1);
                    if (r.Count == 1)
                    {
                        queuerecord t = r[0];
                        t.IsCall = 1;
                        ae.UpdatequeuerecordByID(t);
                        return t;
                    }
                }
            }
            return null;
        }
#endregion

        /// <summary>
        /// Picks the next uncalled record for the given service types. IsCallFrom and IsCallTo both
        /// set to 0 restrict the search to IsCall of 0, and the order is highest queueLevel first,
        /// then id.
        /// </summary>
        public static queuerecord DB_TryGetTop(string winNumber, List<queueservertype> ss)
        {
            string typeIds = "";
            foreach (queueservertype st in ss)
            {
                typeIds = typeIds + "," + st.TypeID;
            }
            if (typeIds.Length > 1)
            {
                typeIds = typeIds.Substring(1);
            }
            Search_queuerecord args = new Search_queuerecord();
            args.Info.PageIndex = 0;
            args.Info.PageSize = MaxRecord;
            args.TypeID = typeIds;
            args.Info.OrderBy = "queueLevel desc,id";
            args.IsCallFrom = args.IsCallTo = 0;
            SearchModel<queuerecord> result;
            lock (lockGetTop)
            {
                using (AppEngineWCF ae = App.NewAE)
                {
                    result = ae.Searchqueuerecord(args);
                    LogHelper.Log.Debug("gettop winnumber="+winNumber+";r.count="+result.Objs.Count);
                    foreach (queuerecord t in result.Objs)
                    {
                        // A record with a blank WinNumber may be taken by any window; otherwise
                        // the numbers must match after trimming and lower-casing. Example: for
                        // window "01", a level 2 record bound to "03" is skipped and the next
                        // level 1 record with an empty WinNumber is taken.
                        if (string.IsNullOrWhiteSpace(t.WinNumber) || (!string.IsNullOrWhiteSpace(t.WinNumber) && t.WinNumber.Trim().ToLower() == winNumber.Trim().ToLower()))
                        {
                            // Marked called and saved while still holding the lock, so a second
                            // caller in this process searching afterwards no longer finds it.
                            t.IsCall = 1;
                            ae.UpdatequeuerecordByID(t);
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the earliest created record with this Queue value; page size 1 means Count is 1
        /// whenever any record matches.
        /// </summary>
        public static queuerecord DB_TryGetRecordByQueue(string queue)
        {
            Search_queuerecord args = new Search_queuerecord();
            args.Info.PageIndex = 0;
            args.Info.PageSize = 1;
            args.Queue = queue;
            args.Info.OrderBy = "CreateTime ASC";
            SearchModel<queuerecord> result;
            using (AppEngineWCF ae = App.NewAE)
            {
                result = ae.Searchqueuerecord(args);
                if (result.Objs.Count == 1)
                {
                    // The record's N1 is set to 1 and saved before it is returned; null is
                    // returned when nothing matches.
                    result.Objs[0].N1 = 1;
                    ae.UpdatequeuerecordByID(result.Objs[0]);
                }
            }
            if (result.Objs.Count == 1)
            {
                return result.Objs[0];
            }
            return null;
        }

        /// <summary>
        /// Searches the cached types first and falls back to the service; a type found only through
        /// the service is not added to the cache.
        /// </summary>
        public static queueservertype DB_GetServerType(string typeID)
        {
            if (GetAllServerTypes().Count > 0)
            {
                foreach (queueservertype st in GetAllServerTypes())
                {
                    if (typeID == st.TypeID)
                    {
                        return st;
                    }
                }
            }
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.GetqueueservertypeByTypeID(typeID);
            }
        }

        /// <summary>
        /// Throws when the type is found neither in the cache nor through the service. The call and
        /// recall updates each add 1 to N1, so with AllowCallCount 3 the check passes at N1 of 3
        /// and fails at 4.
        /// </summary>
        public static bool DB_CanRecall(queuerecordhis h)
        {
            queueservertype t = DB_GetServerType(h.TypeID);
            if (t == null)
            {
                throw new ExSys(LocalizationManager.Get("Nobusinesstypefound") + ".{0}", h.TypeID);
            }
            return h.N1 <= t.AllowCallCount;
        }

        /// <summary>
        /// Returns the search's Total instead of counting the returned page, so the result is not
        /// bounded by the page size.
        /// </summary>
        public static int DB_GetWaitPeason(string typeID)
        {
            Search_queuerecord args = new Search_queuerecord();
            args.Info.PageIndex = 0;
            args.Info.PageSize = MaxRecord;
            args.TypeID = typeID;
            args.Info.OrderBy = "CreateTime ASC";
            SearchModel<queuerecord> result;
            using (AppEngineWCF ae = App.NewAE)
            {
                result = ae.Searchqueuerecord(args);
            }
            return (int)result.Total;
        }

        public static int DB_GetWaitPeasonByWinNumber(string winNumber)
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.QueueRecordService_GetWaitPersionByWinNumber(winNumber);
            }
        }

        /// <summary>
        /// CreateHis copies the record ID into the history row, so the history row keeps the same
        /// ID. The user fields are filled only when a user is given, and the waiting record is
        /// deleted before the history row is inserted on the same connection.
        /// </summary>
        public static queuerecordhis DB_Move2His(queuerecord r, queueuser user)
        {
            queuerecordhis his = CreateHis(r);
            if (user != null)
            {
                his.UserID = user.UserID;
                his.UserName = user.UserName;
            }
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.DeletequeuerecordByID(r.ID);
                ae.Insertqueuerecordhis(his);
            }
            return his;
        }

        public static queuerecordhis DB_GetQueueRecordHisByQueue(string queue)
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.QueueRecordHisService_TryGetQueueRecordHisByQueue(queue);
            }
        }

        public static bool DB_QueueRecordTransfer(string originRecordId, int toType, string toValue)
        {
            using (AppEngineWCF ae = App.NewAE)
            {
                return ae.QueueRecordService_Transfer(originRecordId, toType, toValue);
            }
        }

        /// <summary>
        /// Uses the caller's open connection so that the log row is written inside the same using
        /// block as the history save. It links to the history row through his.ID and copies Queue
        /// into C1.
        /// </summary>
        public static void DB_SaveQueueTransferRecord(AppEngineWCF ae, queuerecordhis his, RecordType recordType)
        {
            queuetransferrecord transferRecord = new queuetransferrecord();
            transferRecord.ID = IDHelper.NewID().ToString();
            transferRecord.RecordType = (int)recordType;
            transferRecord.CreatedTime = DateTime.Now;
            transferRecord.QueueID = his.ID;
            transferRecord.C1 = his.Queue;

            ae.Insertqueuetransferrecord(transferRecord);
        }

        /// <summary>
        /// Stamps every time field with the current time and assigns the calling window. Each
        /// DateTime.Now is read separately, so the stamps can differ slightly. N1 is increased by
        /// 1, which DB_CanRecall compares against the type's limit.
        /// </summary>
        public static void DB_UpdateForCall(queuerecordhis h, queuewin win)
        {
            h.IsCall = 1;
            h.CallTime = DateTime.Now;
            h.StartTime = DateTime.Now;
            h.EndTime = DateTime.Now;
            h.FinishTime = DateTime.Now;
            h.EvaluationTime = DateTime.Now;
            h.WinID = win.WinID;
            h.WinName = win.WinName;
            h.N1++;
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.SavequeuerecordhisByID(h);
                DB_SaveQueueTransferRecord(ae, h, RecordType.Call);
            }
        }

        /// <summary>
        /// Same as DB_UpdateForCall except that WinID and WinName stay unchanged and the log entry
        /// is ReCall.
        /// </summary>
        public static void DB_UpdateForReCall(queuerecordhis h, queuewin win)
        {
            h.IsCall = 1;
            h.CallTime = DateTime.Now;
            h.StartTime = DateTime.Now;
            h.EndTime = DateTime.Now;
            h.FinishTime = DateTime.Now;
            h.EvaluationTime = DateTime.Now;
            h.N1++;
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.SavequeuerecordhisByID(h);
                DB_SaveQueueTransferRecord(ae, h, RecordType.ReCall);
            }
        }

        public static void DB_UpdateForProcessed(queuerecordhis h, queuewin win)
        {
            DateTime time = DateTime.Now;
            h.IsProcessed = 1;
            // Counts whole seconds from CallTime to now, truncating any fraction: a call at
            // 10:00:00 processed at 10:02:30 gives 150.
            h.WaitTime = (int)(time - h.CallTime).TotalSeconds;
            // StartTime is reset to the processing moment, so the ProcessTime set later by
            // DB_UpdateForFinish measures from here and not from the call.
            h.StartTime = time;
            h.EndTime = DateTime.Now;
            h.FinishTime = DateTime.Now;
            h.EvaluationTime = DateTime.Now;
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.SavequeuerecordhisByID(h);
                DB_SaveQueueTransferRecord(ae, h, RecordType.Processed);
            }
        }

        public static void DB_UpdateForApprise(queuerecordhis h, int pjResult)
        {
            // The rating value is stored in Sorce and logged as Apprised.
            h.Sorce = pjResult;
            h.EvaluationTime = DateTime.Now;
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.SavequeuerecordhisByID(h);
                DB_SaveQueueTransferRecord(ae, h, RecordType.Apprised);
            }
        }

        public static void DB_UpdateForPause(queuerecordhis h, queuewin win)
        {
        }

        public static void DB_UpdateForFinish(queuerecordhis h, queuewin win)
        {
            // A null history row is ignored, so finishing when nothing is in progress writes
            // nothing.
            if (h == null)
            {
                return;
            }
            h.IsFinish = 1;
            h.FinishTime = DateTime.Now;
            h.EndTime = DateTime.Now;
            h.EvaluationTime = DateTime.Now;
            // Whole seconds since StartTime, e.g. a start at 10:02:30 and a finish at 10:07:30
            // give 300.
            h.ProcessTime = (int)(DateTime.Now - h.StartTime).TotalSeconds;
            using (AppEngineWCF ae = App.NewAE)
            {
                ae.SavequeuerecordhisByID(h);
                DB_SaveQueueTransferRecord(ae, h, RecordType.Finish);
            }
        }

        public static void DB_UpdateForEvaluation(queuerecordhis h, queuewin win)
        {
        }

        public static bool DB_UpdateForLogin(string userID, string userPwd, queueuser u)
        {
            // Credentials are compared exactly; a mismatch returns false and changes nothing.
            if (u.Account == userID && u.Password == userPwd)
            {
                if (GetAllUsers().Count > 0)
                {
                    foreach (queueuser tmpU in GetAllUsers())
                    {
                        if (tmpU.UserID == u.UserID)
                        {
                            // If the cached copy already has N1 of 1, the method returns true
                            // without writing. Otherwise the cached copy is set to 1 here and the
                            // passed user is then saved.
                            if (tmpU.N1 == 1)
                            {
                                return true;
                            }
                            else
                            {
                                tmpU.N1 = 1;
                                break;
                            }
                        }
                    }
                }

                // Also reached when the user is not in the cache, so the passed object is always
                // saved with N1 of 1 in that case.
                using (AppEngineWCF ae = App.NewAE)
                {
                    u.N1 = 1;
                    ae.UpdatequeueuserByUserID(u);
                }
                return true;
            }
            return false;
        }

        public static void DB_UpdateForLogout(queueuser u)
        {
            if (u == null)
            {
                return;
            }
            // If the cached copy already has N1 of 0, nothing is written. Otherwise the cached
            // object replaces u, so that object is the one saved; a user missing from the cache is
            // saved as passed.
            if (GetAllUsers().Count > 0)
            {
                foreach (queueuser tmpU in GetAllUsers())
                {
                    if (tmpU.UserID == u.UserID)
                    {
                        if (tmpU.N1 == 0)
                        {
                            return;
                        }
                        else
                        {
                            tmpU.N1 = 0;
                            u = tmpU;
                            break;
                        }
                    }
                }
            }
            using (AppEngineWCF ae = App.NewAE)
            {
                u.N1 = 0;
                ae.UpdatequeueuserByUserID(u);
            }
        }


        public static queuerecordhis CreateHis(queuerecord r)
        {
            // Copies the waiting record's data, including its ID, and starts the history row with
            // zero flags and counters and DateTime.MinValue times. The call, processed and finish
            // updates later overwrite those times.
            return new queuerecordhis
            {
                C1 = r.C1,
                C2 = r.C2,
                C3 = r.C3,
                CallTime = DateTime.MinValue,
                CheckTime = r.CheckTime,
                CreateTime = r.CreateTime,
                CustomID = r.CustomID,
                CustomIDCard = r.CustomIDCard,
                CustomName = r.CustomName,
                CustomPhone = r.CustomPhone,
                EndTime = DateTime.MinValue,
                FinishTime = DateTime.MinValue,
                ID = r.ID,
                IsCall = 0,
                IsFinish = 0,
                IsProcessed = 0,
                IsYY = 0,
                N1 = 0,
                N2 = r.N2,
                N3 = r.N3,
                ProcessTime = 0,
                Queue = r.Queue,
                QueueLevel = r.QueueLevel,
                Remark = r.Remark,
                Sorce = 0,
                StartTime = DateTime.MinValue,
                T1 = r.T1,
                T2 = r.T2,
                T3 = r.T3,
                TypeID = r.TypeID,
                TypeName = r.TypeName,
                YYNumber = r.YYNumber
            };
        }

        public static queuewin GetPhysicalCallerWin(int channel, int address)
        {
            queuewin entity = null;
            string name;
            foreach (queuewin tmpEntity in GetAllWins())
            {
                // The key has the form channel|address, e.g. channel 2 and address 15 give "2|15".
                // The first cached window whose CallID equals it is returned, or null if none
                // does.
                name = channel + "|" + address;
                if (tmpEntity.CallID.Equals(name))
                {
                    entity = tmpEntity;
                    break;
                }
            }
            return entity;
        }

        public static List<queueservertype> GetServerTypeByWin(string winID)
        {
            List<queueservertype> toReturn = new List<queueservertype>();
            // Maps a window to its service types through the cached links, in link order; links
            // whose type is not in the cached list are skipped.
            List<queuewin2servertype> w2s = GetAllWin2Types().FindAll(t => t.WinID == winID);
            foreach (queuewin2servertype item in w2s)
            {
                queueservertype x = GetAllServerTypes().Find(t => t.TypeID == item.TypeID);
                if (x != null)
                    toReturn.Add(x);
            }
            return toReturn;
        }

        public static List<queuewin> GetCurrentWinByServerTypeID(string typeID)
        {
            List<queuewin> toReturn = new List<queuewin>();
            // The reverse lookup, from a type to the cached windows linked to it; links to windows
            // that are not cached are skipped.
            List<queuewin2servertype> w2s = GetAllWin2Types().FindAll(t => t.TypeID == typeID);
            foreach (queuewin2servertype item in w2s)
            {
                queuewin x = GetAllWins().Find(t => t.WinID == item.WinID);
                if (x != null)
                    toReturn.Add(x);
            }
            return toReturn;
        }


        public static queueservertype GetServerTypeByTypeID(string typeID)
        {
            // Unlike DB_GetServerType, this searches only the cache and throws when the type is
            // missing instead of asking the service or returning null.
            queueservertype toReturn = GetAllServerTypes().Find(t => t.TypeID == typeID);
            if (toReturn == null)
                throw new ExSys(LocalizationManager.Get("Nobusinesstypefound") + ".{0}", typeID);
            return toReturn;
        }
    }
}
