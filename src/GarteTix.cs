/*
 * Calls a remote web page with a form-style request made of a class name, a method name and a JSON
 * argument array, and parses the JSON reply as a typed result. Every device lookup goes through
 * the private Request helper, which posts to the URL built by WebMainPage. TryGetIP puts a static
 * per-device cache in front of FindByDeviceId and reads the player_local_ip attribute from the
 * cached model, turning a missing attribute or a failed call into a logged empty string.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace TelreBex
{
    /// <summary>
    /// 平台接口
    /// </summary>
    public static class GarteTix
    {
        /// <summary>
        /// Adds the page name sw.aspx to App.WebUrl with one separator between them: a base ending
        /// in a slash or backslash gets sw.aspx directly, and any other base gets /sw.aspx.
        /// </summary>
        private static string WebMainPage
        {
            get
            {
                string url = App.WebUrl;
                if (url.EndsWith("\\"))
                {

                    url += "sw.aspx";
                }
                else if (url.EndsWith("/"))
                {
                    url += "sw.aspx";
                }
                else
                {
                    url += "/sw.aspx";
                }
                return url;
            }
        }
        #region Players

        /// <summary>
        /// 通过设备Id查询设备
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static PlayerModel FindByDeviceId(string deviceId)
        {
            return Request<PlayerModel>("PlayerService", "FindByDeviceId", new object[] { deviceId });
        }
        /// <summary>
        /// 通过设备Id列表查询设备
        /// </summary>
        /// <param name="devIDs"></param>
        /// <returns></returns>
        public static List<PlayerModel> FindByDeviceIds(List<string> devIDs)
        {
            List<PlayerModel> controls = new List<PlayerModel>();
            // GetAllPlayers runs once, when the query is built, and Count and Distinct then filter
            // that list in memory, so all devices are fetched to pick out the requested ids.
            var query = from p in GetAllPlayers()
                        where devIDs.Contains(p.DeviceId)
                        select p;
            // No match leaves the list empty rather than null, and Distinct drops repeats as
            // PlayerModel's equality defines them.
            if (query.Count() > 0)
            {
                controls.AddRange(query.Distinct().ToArray());
            }
            return controls;
        }

        /// <summary>
        /// 查询所有设备
        /// </summary>
        /// <returns></returns>
        public static List<PlayerModel> GetAllPlayers()
        {
            return Request<List<PlayerModel>>("PlayerService", "GetAllPlayers", new object[0]);
        }

        #endregion


        #region private

        private static T Request<T>(string @class, string method, params object[] arguments)
        {
            // The arguments go over as one JSON array, URL-encoded so its quotes, brackets and
            // commas survive the form body; GetAllPlayers sends an empty array.
            string a1 = JsonHelper.SerializeObject(arguments, false);
            a1 = HttpUtility.UrlEncode(a1);
            StringBuilder postParams = new StringBuilder();
            postParams.Append("responderID=common");
            postParams.AppendFormat("&class={0}", @class);
            postParams.AppendFormat("&method={0}", method);
            postParams.AppendFormat("&arguments={0}", a1);
            HttpClient http = new HttpClient();
            return JsonHelper.DeserializeObject<T>(http.Post(WebMainPage, postParams.ToString()));

        }

        private static string GenerateGetRequestUrl(string @class, string method, params object[] argurments)
        {
            string a1 = JsonHelper.SerializeObject(argurments, false);
            a1 = HttpUtility.UrlEncode(a1);
            StringBuilder postParams = new StringBuilder();
            postParams.Append("responderID=common");
            postParams.AppendFormat("&class={0}", @class);
            postParams.AppendFormat("&method={0}", method);
            postParams.AppendFormat("&arguments={0}", a1);
            // The same fields a POST would carry are added as a query string, joined with & when
            // the URL already has a ? and with ? otherwise.
            string result = WebMainPage;
            if (result.Contains("?"))result += "&";
            else result += "?";
            result += postParams;
            return result;
        }
        #region 平台

        private static string GetPlayerAttribte(string name, List<PlayerAttributeModel> atts)
        {
            foreach (PlayerAttributeModel att in atts)
            {
                // Compares names case-insensitively by lowering both sides, returns the first
                // match, and throws when no attribute has the name.
                if (name.ToLower() == att.Name.ToLower())
                {
                    return att.Value;
                }
            }
            throw new Queue.Helper.ExSys("未发现设备属性.{0}", name);
        }
        #endregion

        #endregion


        #region 获取设备的有线网络地址


        /// <summary>
        /// 设备Attribute 设备名称
        /// 设备 attributes 包含 player_local_ip
        /// </summary>
        public static Dictionary<string, PlayerModel> Player_IPs = new Dictionary<string, PlayerModel>();

        /// <summary>
        /// 获取设备的IP地址
        /// </summary>
        /// <param name="devID"></param>
        /// <returns></returns>
        public static string TryGetIP(string devID)
        {
            try
            {
                // A cached device is answered from the model stored on its first lookup, and
                // nothing here refreshes or removes an entry.
                if (Player_IPs.ContainsKey(devID))
                {
                    return GetPlayerAttribte("player_local_ip", Player_IPs[devID].Attributes);
                }
                PlayerModel pm = FindByDeviceId(devID);
                // A device the server does not know returns null and is not cached, so the next
                // call asks the server again.
                if (pm == null) return null;
                // The model is cached before its attribute is read, so a device without
                // player_local_ip stays cached and every later call ends in the empty string
                // below.
                Player_IPs.Add(devID, pm);
                return GetPlayerAttribte("player_local_ip", pm.Attributes);
            }
            catch (Exception ex)
            {
                Queue.Helper.NTrace.LogError(ex);
                return string.Empty;
            }
        }
        #endregion
    }
}
