/*
 * Loads the global queue settings from the database into static properties that the calling, voice
 * and display code in SvcManager read. ParseConfig first sets defaults for the voice fields and
 * fetches the queueconfig rows flagged "Global" through a short-lived engine client. It then
 * matches each row's SysName to one property and parses MoreInfo as an integer, enum member,
 * "true" flag, JSON list or plain text. A value that fails to parse leaves the earlier value in
 * place, while an empty row set or an unknown screenType aborts with ExSys. App.PlayTimes and
 * App.VoiceFormat are applied last, so they override the database.
 */
using System.Collections.Generic;
using Queue.Engine.API;
using Queue.Helper;
using RendaDex.Media.Model;
using RendaDex.Media.Serialization;
using RendaDex.Media.Localization;

namespace TelreBex
{
    partial class SvcManager
    {
        #region 数据库配置项

        /// <summary>
        /// 支持叫号器模式：【虚拟、物理】
        /// 数据库配置项 virtualCall：true/false
        /// </summary>
        public static bool IsVirtualCall { get; private set; }

        /// <summary>
        /// 支持叫号器模式：【虚拟、物理】
        /// 数据库配置项 physicalCall：true/false
        /// </summary>
        public static bool IsPhysicalCall { get; private set; }

        /// <summary>
        /// 需要登陆
        /// 默认false
        /// 数据库配置项 needLogin：true/false
        /// </summary>
        public static bool NeedLogin { get; private set; }

        /// <summary>
        /// 语音类型
        ///   1 reader.exe进行手动转换（默认）
        ///   2 转wav用vb DLL发送
        ///   3 转mp3用mci发送
        /// 数据库配置项 voiceType：1/2/3
        /// </summary>
        public static int VoiceType { get; private set; }

        /// <summary>
        /// 播放每一声号码之间的时间间隔
        /// 数据库配置项 voiceInterval：毫秒
        /// </summary>
        public static int VoiceInterval { get; private set; }

        /// <summary>
        /// TTS 播放的时间间隔
        /// 数据库配置项 TTSvoiceInterval
        /// </summary>
        public static int TTSVoiceInterval { get; private set; }

        /// <summary>
        /// 每一声呼叫中，同一个号码（姓名）读几遍
        /// （适合于排队速度快的客户）
        /// 数据库配置项 voiceTimes：遍数
        /// </summary>
        public static int VoiceTimes { get; private set; }

        /// <summary>
        /// 号码（姓名）前缀，取决于有几声值，自动生成几组声母
        /// 数据库配置项 dingType
        /// </summary>
        public static EDingType DingType { get; private set; }

        /// <summary>
        /// 语音模式 {号码2}号{窗口1}窗口
        /// 数据库配置项 voiceFormat
        /// </summary>
        public static string VoiceFormat { get; private set; }
        /// <summary>
        /// 叫号的时候是否使用 TTS.
        /// </summary>
        public static bool IsTTS { get; private set; }

        #endregion 数据库配置项

        #region 数据库配置项

        /// <summary>
        /// 显示器形式  
        /// LED1 = 1 , LED2 = 2
        /// 数据库配置项 screenType
        /// </summary>
        public static NYCommon.ScreenType ScreenType { get; private set; }

        /// <summary>
        /// 显示器配置 
        /// 数据库配置项 serverConfigData
        /// </summary>
        public static ServerConfigDataModel ServerConfig { get; private set; }

        /// <summary>
        /// 显示器类型(Call状态)   
        /// 数据库配置项 screenTypeData
        /// </summary>
        public static ScreenTypeModel ScreenType_Call { get; private set; }

        /// <summary>
        /// 显示器类型(Work状态)   
        /// 数据库配置项 screenTypeData
        /// </summary>
        public static ScreenTypeModel ScreenType_Work { get; private set; }

        /// <summary>
        /// 显示器类型(Free状态)   
        /// 数据库配置项 screenTypeData
        /// </summary>
        public static ScreenTypeModel ScreenType_Free { get; private set; }

        /// <summary>
        /// 显示器类型(Pause状态)   
        /// 数据库配置项 screenTypeData
        /// </summary>
        public static ScreenTypeModel ScreenType_Pause { get; private set; }

        #endregion 数据库配置项

        #region 方法

        /// <summary>
        /// 服务器配置读取
        /// 修改服务器配置后，请重启服务器。
        /// </summary>
        public static void ParseConfig()
        {
            // Only the voice fields get defaults here. TTSVoiceInterval, the call-mode flags,
            // NeedLogin, IsTTS and the screen settings are not reset, so on a repeated call a
            // setting whose row is missing keeps its earlier value, and on the first call it keeps
            // the type default (0, false or null).
            VoiceType = 1;
            VoiceInterval = 100;
            VoiceTimes = 1;
            DingType = EDingType.None;
            // The default template uses the {ticket} and {window} placeholders that SvcManager
            // fills in when a number is announced.
            VoiceFormat = "请{ticket}号到{window}号窗口";

            List<queueconfig> cfgs;
            // The engine client is disposed as soon as the single query returns; only the list of
            // rows is kept.
            using (AppEngineWCF ae = App.NewAE)
            {
                cfgs = ae.GetqueueconfigsByFlag("Global");
            }
            // An empty result counts as an unconfigured system. The exception reaches CB_Thread,
            // which logs it and retries every ten seconds, so the service waits here rather than
            // starting without settings.
            if (cfgs.Count == 0)
            {
                throw new ExSys(LocalizationManager.Get("systemadministrator"));
            }

            // Rows are applied in list order, so when two rows share a SysName the later one wins.
            // Names are compared case-sensitively: a row named "VoiceType" matches nothing and is
            // ignored.
            foreach (queueconfig cfg in cfgs)
            {
                if (cfg.SysName == "voiceType")
                {
                    int tmpInt;
                    // A value such as "abc" fails TryParse and the default of 1 stays; "3" sets 3
                    // with no range check.
                    if (int.TryParse(cfg.MoreInfo, out tmpInt))
                    {
                        VoiceType = tmpInt;
                    }
                }
                else if (cfg.SysName == "voiceInterval")
                {
                    int tmpInt;
                    if (int.TryParse(cfg.MoreInfo, out tmpInt))
                    {
                        VoiceInterval = tmpInt;
                    }
                }
                else if (cfg.SysName == "TTSvoiceInterval")
                {
                    int tmpInt;
                    if (int.TryParse(cfg.MoreInfo, out tmpInt))
                    {
                        TTSVoiceInterval = tmpInt;
                    }
                }
                else if (cfg.SysName == "dingType")
                {
                    EDingType tmpDing;
                    // The generic Enum.TryParse accepts a member name or any integer text, so "2"
                    // succeeds even if no member has that value; text that fails keeps
                    // EDingType.None.
                    if (EDingType.TryParse(cfg.MoreInfo, out tmpDing))
                    {
                        DingType = tmpDing;
                    }
                }
                else if (cfg.SysName == "voiceFormat")
                {
                    // An empty value keeps the current template instead of clearing it.
                    if (!string.IsNullOrEmpty(cfg.MoreInfo))
                    {
                        VoiceFormat = cfg.MoreInfo;
                    }
                }
                else if (cfg.SysName == "voiceTimes")
                {
                    int tmpInt;
                    if (int.TryParse(cfg.MoreInfo, out tmpInt))
                    {
                        VoiceTimes = tmpInt;
                    }
                }
                else if (cfg.SysName == "physicalCall")
                {
                    // Only the exact lowercase string "true" sets the flag; "True", "1" or an
                    // empty value all set it to false.
                    IsPhysicalCall = cfg.MoreInfo == "true";
                }
                else if (cfg.SysName == "virtualCall")
                {
                    IsVirtualCall = cfg.MoreInfo == "true";
                }
                else if (cfg.SysName == "needLogin")
                {
                    NeedLogin = cfg.MoreInfo == "true";
                }
                else if (cfg.SysName == "screenType")
                {
                    // Only "1", "2" and "3" map to a screen type. Any other value throws out of
                    // ParseConfig, so rows later in the list are not applied and CB_Thread starts
                    // the whole read again.
                    switch (cfg.MoreInfo)
                    {
                        case "1":
                            ScreenType = NYCommon.ScreenType.LED1;
                            break;
                        case "2":
                            ScreenType = NYCommon.ScreenType.LED2;
                            break;
                        case "3":
                            ScreenType = NYCommon.ScreenType.LED_YangBang_BX6Q1;
                            break;
                        default:
                            throw new ExSys(LocalizationManager.Get("systemadministrator"));
                    }
                }
                else if (cfg.SysName == "screenTypeData")
                {
                    // MoreInfo holds a JSON array of ScreenTypeModel. The four state slots are
                    // cleared first, so a state missing from the array ends up null instead of
                    // keeping a layout from an earlier read.
                    List<ScreenTypeModel> lstScreenTypeModel = JsonHelper.DeserializeObject<List<ScreenTypeModel>>(cfg.MoreInfo);
                    ScreenType_Call = null;
                    ScreenType_Free = null;
                    ScreenType_Pause = null;
                    ScreenType_Work = null;
                    // States are matched exactly and in lowercase ("call", "free", "pause",
                    // "work"); when two entries share a state the later one wins.
                    foreach (ScreenTypeModel model in lstScreenTypeModel)
                    {
                        if (model.State == "call")
                        {
                            ScreenType_Call = model;
                        }
                        if (model.State == "free")
                        {
                            ScreenType_Free = model;
                        }
                        if (model.State == "pause")
                        {
                            ScreenType_Pause = model;
                        }
                        if (model.State == "work")
                        {
                            ScreenType_Work = model;
                        }
                    }
                }
                else if (cfg.SysName == "serverConfigData")
                {
                    // Only the entry whose ServerID equals App.ServerID is kept, and the first
                    // such entry wins. With no match ServerConfig stays null; the physical-call
                    // code reads its SerialPort and Channel.
                    List<ServerConfigDataModel> lstServerConfig = JsonHelper.DeserializeObject<List<ServerConfigDataModel>>(cfg.MoreInfo);
                    ServerConfig = null;
                    foreach (ServerConfigDataModel model in lstServerConfig)
                    {
                        if (model.ServerID == App.ServerID)
                        {
                            ServerConfig = model;
                            break;
                        }
                    }
                }
                else if (cfg.SysName == "isTTS")
                {
                    IsTTS = cfg.MoreInfo == "true";
                }
            }

            // Example: an App.PlayTimes of 2 replaces a database voiceTimes of 1, while zero or a
            // negative value leaves the database value.
            if (App.PlayTimes > 0) VoiceTimes = App.PlayTimes;

            // A non-blank App.VoiceFormat replaces both the built-in template and the database
            // one.
            if (!string.IsNullOrWhiteSpace(App.VoiceFormat))
            {
                VoiceFormat = App.VoiceFormat;
            }

        }
        #endregion 方法
    }
}
