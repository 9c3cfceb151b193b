/*
 * Runs the queue-calling service on two threads: CB_Thread loads configuration and then serves
 * software terminals through a Mina listener and/or polls wireless hardware callers on a serial
 * port, while Player_Thread speaks queued TTS text. Both paths turn one-letter commands (T call, P
 * recall, E pause, S process, L finish, N finish and log out, B transfer, Q login) into state
 * changes on a per-window ProcessObj, plus DBManager record updates. Hardware objects are kept by
 * caller address in PhysicalProcHelper, software ones by window number in VirtualProcHelper.
 * Display, voice and evaluator output runs in Handle_Show_* tasks limited by a ten-slot semaphore,
 * which the API-facing Show* methods share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Linq;
using Queue.Engine.API;

using Queue.Helper;
using RendaDex.Media.Model;
using RendaDex.Media.Model.API;
using RendaDex.Media.Localization;
using System.Text;
using RendaDex.Media.Serialization;

using TelreBex.API;
using Newtonsoft.Json;
using System.Threading.Tasks;
using TelreBex.Services;
using Mina.Core.Session;
using NLog;

namespace TelreBex
{
    /// <summary>
    /// 定义 public class SvcManager
    /// </summary>
    public partial class SvcManager
    {
        #region 变量定义

        //LED消息的标志
        private const string Ticket = "{ticket}";
        /// <summary>
        /// Together with Ticket, these are the placeholders that GetLedFirstLine and
        /// GetLedSecondLine replace in layout templates. The TTS paths lowercase the template first
        /// and match the literal "{winname}" instead of WindowName.
        /// </summary>
        private const string Window = "{window}";
        private const string WindowName = "{winName}";
        private const string Name = "{name}";

        /// <summary>
        /// Caps concurrent output tasks at ten. Each Handle_Show_* and Show* method takes a slot
        /// with WaitOne before Task.Factory.StartNew and releases it in the task's finally, so an
        /// eleventh caller blocks on its own thread until a running task completes.
        /// </summary>
        private static Semaphore semaphore = new Semaphore(10, 10);
        /// <summary>
        /// nlog and logger are both the class logger for this type; nlog records per-window errors
        /// of the hardware loop, and logger records the request and response traces of the software
        /// path.
        /// </summary>
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// tmpThread runs CB_Thread; StopThread aborts and joins it, and isRunning checks whether
        /// it is still alive.
        /// </summary>
        private static Thread tmpThread = null;
        //语音处理进程
        private static Thread playerThread = null;

        /// <summary>
        /// Set under lckThread by StartThread and cleared by StopThread, or by CB_Thread's finally
        /// when no virtual listener is active. The hardware polling loop exits when it reads false.
        /// </summary>
        private static bool tmpThreadRunning = false;
        /// <summary>
        /// lckThread guards tmpThreadRunning. _ledThreadObj serializes whole dynamic-LED sessions,
        /// _GetTopThread makes DB_GetTop calls run one at a time, _obj holds TTS playback in
        /// Player_Thread, and _ledObj keeps the two lines sent to an LED2 screen together.
        /// </summary>
        private static object lckThread = new object();
        private static object _ledThreadObj = new object();
        private static object _GetTopThread = new object();
        private static object _obj = new object();
        private static object _ledObj = new object();
        /// <summary>
        /// Set by InitConfig when jTTS_Init returns 0 or 1.
        /// </summary>
        private static bool bInitialed = false;

        //待播放的TTS语音
        private static List<string> playerMusics = new List<string>();

        /// <summary>
        /// 显示器命令的超时，单位毫秒
        /// </summary>
        private static int callTimeout = 3000;

        //叫号器接口
        public static WirelessService devObj = null;


        /// <summary>
        /// Login token shared by every software terminal. It is created at the first StartThread
        /// from the local time in yyyyMMddHHmmssffff form, handed out by Virtual_Login, and must be
        /// echoed by every non-login request while NeedLogin is on. It is kept across stop and
        /// start within the same process.
        /// </summary>
        private static string session = "";

        /// <summary>
        /// 是否启动日志记录。
        /// 每次发送至无线叫号器的命令，都记录日志。
        /// </summary>
        public static bool logEnable = false;

        /// <summary>
        /// 启动日志记录时，日志记录的条件
        /// 如果是空，则全部记录。
        /// </summary>
        public static string logAddressRange = "";

        #endregion 变量定义

        #region 属性

        /// <summary>
        /// 正在运行中
        /// </summary>
        public static bool isRunning
        {
            // True only while the flag is set and the call thread is alive; because of the &&
            // short-circuit, tmpThread is read only after the flag check passes.
            get
            {
                return tmpThreadRunning && tmpThread.IsAlive;
            }
        }

        #endregion 属性

        #region 方法

        /// <summary>
        /// 启动Service
        /// </summary>
        public static void StartThread()
        {
            // Any failure, including a second start while already running, is logged here and not
            // thrown to the caller.
            try
            {
                lock (lckThread)
                {
                    // The flag is set under the lock before any thread is created, so a concurrent
                    // second StartThread sees it and throws into the catch below.
                    if (tmpThreadRunning) throw new ExSys("Thread is running!");
                    tmpThreadRunning = true;
                }

                // An existing session is reused, so terminals that logged in before a stop and
                // restart in the same process stay valid.
                if (string.IsNullOrWhiteSpace(session))
                {
                    session = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                }

                NTrace.LogAppMessage(App.AppName, "v{0} is starting...", App.Ver);

                //开启叫号线程
                tmpThread = new Thread(new ParameterizedThreadStart(CB_Thread));
                // SetApartmentState must be called before Start, otherwise the runtime throws;
                // both service threads run in a single-threaded apartment.
                tmpThread.SetApartmentState(ApartmentState.STA);
                tmpThread.Start();

                //语音线程
                playerThread = new Thread(new ParameterizedThreadStart(Player_Thread));
                playerThread.SetApartmentState(ApartmentState.STA);
                playerThread.Start();
                // PlayMusic runs its own worker for the non-TTS voice path; StopThread stops it
                // again.
                PlayMusic.StartThread();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 音乐处理线程委托
        /// </summary>
        /// <param name="obj"></param>
        private static void Player_Thread(object obj)
        {
            try
            {
                // Polls once a second. Each pass plays at most one queued string and then keeps
                // _obj for seven more seconds, so consecutive announcements start at least eight
                // seconds apart.
                while (true)
                {
                    Thread.Sleep(1000);
                    // The inner try keeps one failed playback from ending the thread. Only
                    // ThreadAbortException, raised by StopThread's Abort, breaks the loop.
                    try
                    {
                        if (playerMusics.Count > 0)
                        {
                            lock (_obj)
                            {
                                // The same parameter pair is set in ShowWindow and ShowSynthesize
                                // before playing; the interval value comes from TTSVoiceInterval.
                                Jtts.jTTS_SetParam(4, (uint)TTSVoiceInterval);
                                Jtts.jTTS_SetParam(3, 9);
                                Jtts.jTTS_Play(playerMusics[0], 0);
                                // The head is removed only after jTTS_Play returns, under the list
                                // lock that Handle_Show_Call and Handle_Show_ReCall also take when
                                // they append.
                                lock (playerMusics) playerMusics.RemoveAt(0);

                                System.Threading.Thread.Sleep(1000 * 7);
                            }
                        }
                    }
                    catch (ThreadAbortException abortEx)
                    {
                        NTrace.LogAppError(App.AppName, abortEx);
                        break;
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError(App.AppName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static void StopThread()
        {
            try
            {
                lock (lckThread)
                {
                    // Returns quietly when the service is not running, so a second StopThread does
                    // nothing.
                    if (!tmpThreadRunning) return;
                    tmpThreadRunning = false;
                }

                NTrace.LogMessage("v{0} is stopping...", App.Ver);

                //停止
                tmpThread.Abort();
                // After the abort, Join waits until CB_Thread has run its finally block and logged
                // the stop; only then are the listener, cached objects and players torn down.
                tmpThread.Join();
                // Closes the Mina acceptor that Dowork_VirtualCall opened; CB_Thread's finally
                // leaves it open for this step.
                MinaManager.AcceptorClose();

                DBManager.ClearAllObjs();

                PlayMusic.StopThread();
                // The player thread is aborted last; its ThreadAbortException handler logs the
                // abort and leaves the loop.
                playerThread.Abort();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 初始化配置
        /// </summary>
        private static void InitConfig()
        {
            try
            {
                // Runs only when isTTS is configured, so it must follow ParseConfig, which
                // CB_Thread does.
                if (IsTTS)
                {
                    NTrace.LogMessage(LocalizationManager.Get("InitializeTTS"));
                    int ret = Jtts.jTTS_Init(null, null);
                    // Return codes 0 and 1 both set bInitialed; other codes still fall through to
                    // the code-page step below.
                    if (ret == 0 || ret == 1)
                    {
                        bInitialed = true;
                    }

                    Jtts.JTTS_CONFIG jcg;
                    ret = Jtts.jTTS_Get(out jcg);
                    // The engine configuration is read, its code page is set to Encoding.Default's
                    // code page, and the configuration is written back.
                    jcg.nCodePage = (ushort)Encoding.Default.CodePage;
                    Jtts.jTTS_Set(ref jcg);
                }
            }
            catch (Exception ex)
            {
                // A TTS setup failure is logged, and the call thread goes on to start the call
                // modes.
                NTrace.LogMessage(LocalizationManager.Get("InitializeTTSFailed") + ":" + ex);
            }
        }

        /// <summary>
        /// 叫号线程委托
        /// </summary>
        /// <param name="args"></param>
        [HandleProcessCorruptedStateExceptions]
        public static void CB_Thread(object args)
        {
            // Retries ParseConfig every ten seconds until it succeeds, for example while the
            // database is unreachable or has no Global rows; nothing below runs before the
            // settings are loaded. Only StopThread's Abort ends this loop early.
            while (true)
            {
                try
                {
                    NTrace.LogAppMessage(App.AppName, LocalizationManager.Get("Detectionnetwork"));
                    NTrace.LogAppMessage(App.AppName, "v{0} started.", App.Ver);
                    ParseConfig();
                    NTrace.LogAppMessage(App.AppName, LocalizationManager.Get("ReadCompleted"));

                    break;
                }
                catch (Exception ex)
                {
                    NTrace.LogAppMessage(App.AppName, ex.ToString());
                    Thread.Sleep(1000 * 10);
                    continue;

                }
            }

            // InitConfig reads IsTTS, so it must come after the configuration loop.
            InitConfig();
            try
            {
                // A failure while starting virtual mode is logged and does not keep physical
                // polling from starting.
                try
                {
                    if (IsVirtualCall)
                    {
                        NTrace.LogAppMessage(App.AppName, LocalizationManager.Get("SoftwareStart"));
                        // Dowork_VirtualCall returns once the listener is registered; software
                        // requests are then handled on Mina's threads, not on this one.
                        Dowork_VirtualCall();
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }

                if (IsPhysicalCall)
                {
                    NTrace.LogAppMessage(App.AppName, LocalizationManager.Get("HardwareStart"));

                    // Polls all wireless callers once per App.ScanInterval milliseconds until
                    // StopThread clears the flag. A failed pass is logged and the next pass tries
                    // again, reopening the serial port as well.
                    while (true)
                    {
                        if (!tmpThreadRunning)
                        {
                            NTrace.LogError("break");
                            break;
                        }

                        Thread.Sleep(App.ScanInterval);

                        try
                        {
                            Dowork_PhysicalCall();
                        }
                        catch (Exception ex)
                        {
                            NTrace.LogAppError(App.AppName, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
            finally
            {
                lock (lckThread)
                {
                    // The software-keypad listener outlives this thread: StopThread closes it.
                    if (!IsVirtualCall) tmpThreadRunning = false;
                }

                // Also logged when StopThread aborts this thread, since finally blocks run while a
                // ThreadAbortException unwinds.
                NTrace.LogAppMessage(App.AppName, "TelreBex v{0} stopped.", App.Ver);
            }
        }

        public static void Dowork_VirtualCall()
        {
            if (IsVirtualCall)
            {
                // APIManager and the Mina acceptor are started together, so both software entry
                // points come up at the same time.
                API.APIManager.Start();
                MinaManager.AcceptorInit();

                // Unsubscribing first leaves exactly one handler even if this runs again, so each
                // message is answered once.
                MinaManager.RevMessageEvent -= VirtualCallAction;
                MinaManager.RevMessageEvent += VirtualCallAction;
            }
        }

        /// <summary>
        /// APIManager 接口调用 显示窗口
        /// </summary>
        /// <param name="queueApi">参数模型</param>
        /// <param name="cmd">命令</param>
        /// <param name="model">响应模型</param>
        public static void ShowWindow(QueueAPIModel queueApi, string cmd, out ResponseModel model)
        {
            model = new ResponseModel();
            // Without a DeviceId the request fails at once and no semaphore slot is taken.
            if (string.IsNullOrEmpty(queueApi.DeviceId))
            {
                model.Msg = LocalizationManager.Get("DeviceCheck");
                model.Success = false;
                return;
            }

            // The slot is taken on the caller's thread and released in the task's finally. The
            // response is filled before the task sends anything, so Success only means the work
            // was queued.
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    SendToLcdWindow(queueApi.DeviceId, cmd);

                    // Voice plays only when the request asks for a call, and the announcement
                    // repeats VoiceTimes times.
                    if (queueApi.Call)
                    {
                        for (int i = 0; i < VoiceTimes; i++)
                        {
                            if (IsTTS)
                            {
                                Jtts.jTTS_SetParam(4, (uint)TTSVoiceInterval);
                                Jtts.jTTS_SetParam(3, 9);
                                // The template is trimmed and lowercased before substitution, so
                                // only lowercase placeholders match and {winName} is matched as
                                // {winname}; substituted values keep their case. Example:
                                // "请{ticket}号到{window}号窗口" with Ticket "A012" and Window "3"
                                // becomes "请A012号到3号窗口". The text plays on this task thread, not
                                // through the playerMusics queue.
                                Jtts.jTTS_Play(VoiceFormat.Trim().ToLower()
                                    .Replace(Ticket, queueApi.Ticket)
                                    .Replace(Window, queueApi.Window)
                                    .Replace("{winname}", getAlias(queueApi.Window, queueApi.Alias))
                                    .Replace(Name, queueApi.Name), 0);
                            }
                            else PlayMusic.Play(VoiceFormat
                                , queueApi.Ticket, queueApi.Window, getAlias(queueApi.Window, queueApi.Alias), queueApi.Name
                                , VoiceInterval, DingType, VoiceType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            // Set no matter what the background task later does.
            model.Success = true;
            model.ResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        }

        /// <summary>
        /// APIManager 接口调用 一体机
        /// </summary>
        /// <param name="queueApi">参数模型</param>
        /// <param name="cmd">命令</param>
        /// <param name="model">响应模型</param>
        public static void ShowSynthesize(QueueAPIModel queueApi, string cmd, out ResponseModel model)
        {
            model = new ResponseModel();
            // Here the slot is taken before validation, so the DeviceId check must release it
            // before returning; Success is not set on that path.
            semaphore.WaitOne();
            List<string> playerIDs = new List<string>();
            if (string.IsNullOrEmpty(queueApi.DeviceId))
            {
                model.Msg = LocalizationManager.Get("DeviceCheck");
                semaphore.Release();
                return;
            }

            // DeviceId is a comma-separated list of player ids; for example "p1,p2" sends the same
            // cmd to both players.
            var strs = queueApi.DeviceId.Split(',');
            foreach (string id in strs)
            {
                playerIDs.Add(id);
            }

            Task.Factory.StartNew(() =>
            {

                try
                {
                    SendToLcdSynthesize(playerIDs, cmd);
                    if (queueApi.Call)
                    {
                        for (int i = 0; i < VoiceTimes; i++)
                        {
                            if (IsTTS)
                            {
                                Jtts.jTTS_SetParam(4, (uint)TTSVoiceInterval);
                                Jtts.jTTS_SetParam(3, 9);
                                Jtts.jTTS_Play(VoiceFormat.Trim().ToLower()
                                    .Replace(Ticket, queueApi.Ticket)
                                    .Replace(Window, queueApi.Window)
                                    .Replace("{winname}", getAlias(queueApi.Window, queueApi.Alias))
                                    .Replace(Name, queueApi.Name), 0);
                            }
                            else PlayMusic.Play(VoiceFormat
                                , queueApi.Ticket, queueApi.Window, getAlias(queueApi.Window, queueApi.Alias), queueApi.Name
                                , VoiceInterval, DingType, VoiceType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            model.Success = true;
            model.ResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        }

        /// <summary>
        /// APIManager 接口调用 评价器
        /// </summary>
        /// <param name="queueApi">参数模型</param>
        /// <param name="cmd">命令</param>
        /// <param name="model">响应模型</param>
        public static void ShowEvaluation(QueueAPIModel queueApi, string cmd, out ResponseModel model)
        {
            model = new ResponseModel();
            // There is no DeviceId check here; the task resolves the IP itself, and any failure is
            // only logged.
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string msg = "";
                    // T sends the work message and E the pause message; for L and any other type
                    // msg stays empty and is sent as it is.
                    switch (queueApi.Type)
                    {
                        case "T":
                            //叫号=>服务
                            msg = NYCommon.GetEvaluationMsg_Work();
                            break;
                        case "E":
                            //服务 => 暂停
                            msg = NYCommon.GetEvaluationMsg_Pause();
                            break;
                        case "L":
                            break;
                        default:
                            //通知
                            break;
                    }
                    // Evaluators are addressed on UDP port 6107, the same port SendToEvaluating
                    // uses when an address has no port.
                    UDPManager.SendMsgToEvaluating(GarteTix.TryGetIP(queueApi.DeviceId), 6107, msg);
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            model.Success = true;
            model.ResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        }

        public static void VirtualCall(RequestModel request, out ResponseModel response)
        {
            NTrace.AddFileListeners(App.AppName);

            ReceiveLog(request);

            response = new ResponseModel();
            try
            {
                // While NeedLogin is on, every command except Q must carry the current session.
                // Only the first character of Cmd is checked, without regard to case.
                if (NeedLogin && request.Cmd[0].ToString().ToUpper() != "Q")
                {
                    // A blank or different session, for example one issued by an earlier process,
                    // gets AgainLogin and an immediate logged reply, and no command runs.
                    if (string.IsNullOrWhiteSpace(request.Session) || !session.Equals(request.Session))
                    {
                        response.Success = false;
                        response.Msg = LocalizationManager.Get("AgainLogin");   //需重新登录
                        response.ResponseTime = DateTime.Now.ToString();

                        SendLog(request.WinNumber, response);
                        return;
                    }
                }

                // cmdList keeps the command letter at index 0 and the handlers read parameters
                // from index 1 on; for example "P,A012" gives queue A012 to Virtual_ReCall.
                string[] cmdList = request.Cmd.Split(',');
                // Dispatch looks only at the first character, so "Tx,1" runs as T. An unknown
                // letter matches no case and leaves the fresh ResponseModel unchanged apart from
                // the time and session set below.
                switch (request.Cmd[0].ToString().ToUpper())
                {
                    //Call
                    case "T":
                        Virtual_Call(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //ReCall
                    case "P":
                        Virtual_ReCall(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Pause
                    case "E":
                        Virtual_Pause(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Finished  无需登录
                    case "N":
                        Virtual_NoLoginFinised(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Process
                    case "S":
                        Virtual_Process(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Finished
                    case "L":
                        Virtual_Finised(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Move
                    case "B":
                        Virtual_MoveWin(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Wait
                    case "W":
                        Virtual_WaitPersons(cmdList, request.WinNumber, request.Account, out response);
                        break;

                    //Login
                    case "Q":
                        Virtual_Login(cmdList, request.WinNumber, request.Account, out response);
                        break;
                }
            }
            catch (Exception ex)
            {
                // An out parameter aliases the caller's variable, so response holds whatever the
                // handler assigned before throwing; the exception text becomes its message.
                response.Msg = ex.Message;
                NTrace.LogAppError(App.AppName, ex);
            }
            response.ResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The session is echoed only when login is off or the request already carried it.
            // Virtual_Login sets Session itself, so a successful Q reply carries it too.
            if (!NeedLogin || session.Equals(request.Session)) response.Session = session;

            SendLog(request.WinNumber, response);
        }

        /// <summary>
        /// Mina message handler: runs VirtualCall synchronously and writes the JSON-serialized
        /// response back on the same session.
        /// </summary>
        private static void VirtualCallAction(RequestModel request, IoSessionMessageEventArgs e)
        {
            ResponseModel response;
            VirtualCall(request, out response);

            string result = JsonConvert.SerializeObject(response);

            //发送数据，
            e.Session.Write(result);
        }

        public static void Dowork_PhysicalCall()
        {
            if (IsPhysicalCall)
            {
                // The device object is created once and reused across passes and restarts.
                if (devObj == null)
                {
                    devObj = new ZXWireless();
                }

                // The serial port number comes from this server's ServerConfig entry. The cast to
                // byte keeps the low eight bits, so 3 stays 3 while 259 also becomes 3.
                byte b = (byte)ServerConfig.SerialPort;
                // The device is connected again on every pass; a failed open is logged, and
                // scanning still goes ahead.
                if (!devObj.ny_ConnectDevice(b))
                {
                    NTrace.LogAppMessage(App.AppName, "Open Com{0} fail!", b);
                }

                //物理叫号器
                PhysicalCall();
            }
        }

        /// <summary>
        /// 物理叫号器
        /// </summary>
        public static void PhysicalCall()
        {
            List<queueservertype> s = DBManager.GetAllServerTypes();
            List<queuewin> ws = DBManager.GetAllWins();
            int count;
            int isTakeOver;
            int serverType;
            int command;
            string param;
            string[] cmdParam;
            // One pass visits every window. Each window runs in its own try, so an error on one
            // caller is logged and the other windows are still scanned.
            foreach (queuewin w in ws)
            {
                try
                {
                    int address = 0, channel = 0;
                    count = 0;
                    isTakeOver = 0;
                    serverType = 0;
                    command = 0;

                    // Windows without a caller address or channel, or on a channel other than this
                    // server's (channel 2 while ServerConfig.Channel is 1), are skipped.
                    ProcessObj.ParseCallAddress(w, out address, out channel);
                    if (address == 0 || channel == 0 || channel != ServerConfig.Channel) continue;

                    count = DBManager.DB_GetWaitPeasonByWinNumber(w.WinNumber);
                    // When ClearCall_FindClear reports no mark for the address, the caller's
                    // history record is cleared and ClearCall_IfExistsAdd is called with true.
                    // While NeedLogin is on, the first LCD line also shows the Unlogged text.
                    if (!CallerHelper.ClearCall_FindClear(address))
                    {
                        devObj.ny_ClearCallerHistoryRecord(address);
                        CallerHelper.ClearCall_IfExistsAdd(address, true);

                        if (NeedLogin)
                        {
                            devObj.ny_LCDLine1Send(address, LocalizationManager.Get("Unlogged"));
                        }
                    }

                    // The window's waiting count goes out with the scan; a false result skips the
                    // window for this pass.
                    if (!devObj.ny_ScanDevice(address, count)) continue;

                    // Waits 100 ms between the scan and reading the device's response.
                    Thread.Sleep(100);
                    int cmdIndex = 0;
                    // The handlers use cmdIndex as the caller address. isTakeOver, serverType and
                    // command are read only by the B and Y handlers.
                    param = devObj.ny_GetResponseCommand(ref cmdIndex, ref isTakeOver, ref serverType, ref command);
                    // A zero cmdIndex or a blank parameter string means no command is pending.
                    if (cmdIndex == 0 || string.IsNullOrWhiteSpace(param)) continue;

                    // param is comma-separated with the command letter first, for example "P,A012"
                    // to recall A012; login reads fields 2 and 3 as account and password.
                    cmdParam = param.Split(',');

                    Log(cmdIndex.ToString(), "[CMD]: {0}  {1}  {2}  {3}", new object[] { cmdIndex, param, isTakeOver, serverType });

                    // Matching uses the whole first field, uppercased; unknown letters are
                    // ignored.
                    switch (cmdParam[0].ToUpper())
                    {
                        //Call
                        case "T":
                            Cmd_Call(cmdParam, cmdIndex);
                            break;

                        //ReCall
                        case "P":
                            Cmd_ReCall(cmdParam, cmdIndex);
                            break;

                        //Wait
                        case "F":
                            Cmd_Wait(cmdParam, cmdIndex);
                            break;

                        //Pause
                        case "E":
                            Cmd_Pause(cmdParam, cmdIndex);
                            break;

                        //Finished(No user login)
                        case "N":
                            Cmd_NoLoginFinised(cmdParam, cmdIndex);
                            break;

                        //Process
                        case "S":
                            Cmd_Process(cmdParam, cmdIndex);
                            break;

                        //Finished
                        case "L":
                            Cmd_Finised(cmdParam, cmdIndex);
                            break;

                        //Move
                        case "B":
                            // For B, the device's isTakeOver and serverType values become the
                            // transfer target and its kind.
                            Cmd_Move(cmdParam, cmdIndex, isTakeOver, serverType);
                            break;

                        //Login
                        case "Q":
                            Cmd_Login(cmdParam, cmdIndex);
                            break;
                        //Apprise
                        case "Y":
                            // For Y, the device's command value is the rating.
                            Cmd_Apprise(cmdIndex, command);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                }
            }
        }

        /// <summary>
        /// 来电（T,呼叫）
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Call(string[] cmdList, int address)
        {
            // While NeedLogin is on, a caller that has not logged in is told to sign in and
            // nothing else happens.
            if (!ValidLogin(address, cmdList[0], "Call"))
            {
                return;
            }

            // The ProcessObj found by caller address carries state between commands; it is null
            // until a handler has added one for this address.
            ProcessObj obj = PhysicalProcHelper.Find(address);

            // The window is looked up by this server's channel and the caller address; a caller
            // with no bound window is rejected by ValidWindow.
            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);
            if (!ValidWindow(address.ToString(), cmdList[0], win, "Call"))
            {
                return;
            }

            // A new ProcessObj is registered before the queue is checked, so a call that finds no
            // waiting ticket still leaves an entry for the address.
            if (obj == null)
            {
                obj = new ProcessObj();
                obj.CallAddress = address;
                obj.ParseAddress(win);

                //Add to Obj list
                PhysicalProcHelper.AddProcess(obj);
            }
            else
            {
                // Pressing call again while a number is being called takes no new ticket; the
                // current number is sent to the caller's display once more.
                if (obj.State == NYCommon.CallState.Call)
                {
                    MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inthecall"));
                    Log(address.ToString(), "[Call]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });

                    setNumber(address, obj.RecordHis.Queue, 60);
                    return;
                }
            }

            queuerecord record = null;
            // Virtual_Call takes the same lock, so hardware and software calls never read the
            // queue head at the same moment.
            lock (_GetTopThread)
            {
                record = DBManager.DB_GetTop(win.WinNumber);
            }

            if (record == null)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("Nonumbercurrently"));
                Log(address.ToString(), "[Call]: address {0} winNumber {1} " + LocalizationManager.Get("Nonumbercurrently"), new object[] { address, win.WinNumber });
                //没有更多人
                return;
            }

            // The record moves to history under the process's user, which is null when nobody has
            // logged in on this address.
            queuerecordhis h = DBManager.DB_Move2His(record, obj.User);
            if (!ValidQueueRecordHis(address.ToString(), cmdList[0], win.WinNumber, record.Queue, h, "Call"))
            {
                return;
            }

            // The service type comes from the queue record. An unknown TypeID stops the call here,
            // after the record has already moved to history.
            queueservertype s = DBManager.GetServerTypeByTypeID(record.TypeID);
            if (!ValidQueueServer(address.ToString(), cmdList[0], win.WinNumber, record.Queue, h.TypeID, s, "Call"))
            {
                return;
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, record.Queue, "");

            //Record更新
            DBManager.DB_UpdateForCall(h, win);

            // The ProcessObj now holds everything that Handle_Show_Call and later Wait, Process
            // and Finish commands read: window, service type and history record.
            obj.CallAddress = address;
            obj.ServerType = s;
            obj.Win = win;
            obj.RecordHis = h;
            obj.State = NYCommon.CallState.Call;

            // The ticket goes to the caller's display before the screen and voice task is queued.
            setNumber(address, h.Queue, 60);

            Handle_Show_Call(obj);
        }

        private static bool setNumber(int address, string number, int bltime)
        {
            // Retries every 100 ms until callTimeout is used up. With 3000 ms that is up to 30
            // attempts, about three seconds, before the address and number are logged and false is
            // returned.
            int count = callTimeout;
            while (count > 0)//一个窗口如果经常超时，可能设备有故障
            {
                if (devObj.ny_SetNumber(address, number, App.Bltime))
                {
                    return true;
                }
                count -= 100;
                System.Threading.Thread.Sleep(100);
            }
            NTrace.LogMessage(LocalizationManager.Get("Transceiver") + ".{0},{1}", address, number);
            return false;
        }
        private static bool setRecall(int address)
        {
            // The same retry loop as setNumber, sending the P acknowledgement to the caller
            // instead of a number.
            int count = callTimeout;
            while (count > 0)//一个窗口如果经常超时，可能设备有故障
            {
                if (devObj.ny_CallReponse(address, "P"))
                {
                    return true;
                }
                count -= 100;
                System.Threading.Thread.Sleep(100);
            }
            NTrace.LogMessage(LocalizationManager.Get("Transceiver") + ".{0},{1}", address, "P");
            return false;
        }

        /// <summary>
        /// 重呼(P,重呼，号码)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_ReCall(string[] cmdList, int address)
        {
            if (!ValidLogin(address, cmdList[0], "ReCall")) return;
            // Recall needs the ticket number as its second field; "P" alone or "P, " is rejected.
            if (!ValidCmd(address.ToString(), cmdList, "ReCall")) return;

            string queue = cmdList[1];

            ProcessObj obj = PhysicalProcHelper.Find(address);

            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);
            if (!ValidWindow(address.ToString(), cmdList[0], win, "ReCall")) return;

            // Unlike Cmd_Call, a new object is not registered until the recall has passed every
            // check.
            if (obj == null)
            {
                obj = new ProcessObj();
                obj.CallAddress = address;
                obj.ParseAddress(win);
            }
            else
            {
                // A second recall while already in ReCall only acknowledges the caller again.
                if (obj.State == NYCommon.CallState.ReCall)
                {
                    MonitoringManager.Update(address.ToString(), cmdList[0], "0", "", LocalizationManager.Get("Recalling"));
                    Log(address.ToString(), "[ReCall]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });

                    setRecall(address);
                    return;
                }
            }

            queuerecordhis recordHis = null;
            //根据号码找队列里面该表的记录
            queuerecord record = DBManager.DB_TryGetRecordByQueue(queue);
            // A ticket still waiting in the queue moves to history and is logged under its own
            // number; otherwise the ticket's history record is used.
            if (record != null)
            {
                recordHis = DBManager.DB_Move2His(record, obj.User);
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, record.Queue, "");
            }
            else
            {
                //队列里面并没有更多，而是最近叫过号(取出所有的历史表来)
                recordHis = DBManager.DB_GetQueueRecordHisByQueue(queue);
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, queue, "");
            }
            if (!ValidQueueRecordHis(address.ToString(), cmdList[0], win.WinNumber, queue, recordHis, "ReCall")) return;

            queueservertype s = DBManager.GetServerTypeByTypeID(recordHis.TypeID);
            if (!ValidQueueServer(address.ToString(), cmdList[0], win.WinNumber, queue, recordHis.TypeID, s, "ReCall")) return;

            // When N1 exceeds AllowCallCount, for example N1 = 4 with a limit of 3, the recall is
            // refused, the message shows [5] against [3], and the caller still gets its P
            // acknowledgement.
            if (recordHis.N1 > s.AllowCallCount)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, queue,
                    string.Format(LocalizationManager.Get("exceedsthelimit") + "[{0}]" + LocalizationManager.Get("timeupto") + "[{1}]" + LocalizationManager.Get("times"),
                    recordHis.N1 + 1, s.AllowCallCount));
                Log(address.ToString(), "[ReCall]: address {0} " + LocalizationManager.Get("exceedsthelimit") + "[{1}]" + LocalizationManager.Get("timeupto") + "[{2}]" + LocalizationManager.Get("times"),
                    new object[] { address, recordHis.N1 + 1, s.AllowCallCount });
                setRecall(address);
                return;
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, queue, "");

            DBManager.DB_UpdateForReCall(recordHis, win);

            obj.CallAddress = address;
            obj.ServerType = s;
            obj.Win = win;
            obj.RecordHis = recordHis;
            obj.State = NYCommon.CallState.ReCall;

            //Add to Obj list
            PhysicalProcHelper.AddProcess(obj);

            // The acknowledgement goes out before the display and voice task is queued.
            setRecall(address);
            Handle_Show_ReCall(obj);
        }

        /// <summary>
        /// 等候(F,等候)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Wait(string[] cmdList, int address)
        {
            if (!ValidLogin(address, cmdList[0], "Wait")) return;
            if (!ValidCmd(address.ToString(), cmdList, "Wait")) return;

            ProcessObj obj = PhysicalProcHelper.Find(address);

            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);

            if (!ValidWindow(address.ToString(), cmdList[0], win, "Wait")) return;

            // Wait needs an existing ProcessObj in Call or ReCall; without one, or in any other
            // state, the command is reported and ignored.
            if (obj == null)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", "ProcessObj" + LocalizationManager.Get("doesnotexist"));
                Log(address.ToString(), "[Wait]: address {0} ProcessObj" + LocalizationManager.Get("doesnotexist"), new object[] { address });
                //不存在业务可以等候
                return;
            }
            if (obj.State != NYCommon.CallState.Call && obj.State != NYCommon.CallState.ReCall)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("waiting"));
                Log(address.ToString(), "[Wait]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });
                //非叫号、重呼状态，客户端报错了
                return;
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", "");

            // Moving to Wait is what lets a later S command start processing; no display update is
            // sent for this step.
            obj.State = NYCommon.CallState.Wait;
            obj.CallAddress = address;
            obj.ParseAddress(win);

            //Add to Obj list
            PhysicalProcHelper.AddProcess(obj);
        }

        /// <summary>
        /// 暂停(E,暂停)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Pause(string[] cmdList, int address)
        {
            // Pause has no login check, so a caller can pause without a logged-in user.
            ProcessObj obj = PhysicalProcHelper.Find(address);

            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);
            if (!ValidWindow(address.ToString(), cmdList[0], win, "Pause")) return;

            // A ProcessObj created here has no record or user, and the pause display is still
            // sent.
            if (obj == null)
            {
                obj = new ProcessObj();
            }
            else
            {
                // A second pause is reported and ignored.
                if (obj.State == NYCommon.CallState.Pause)
                {
                    MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("Suspended"));
                    Log(address.ToString(), "[Pause]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });
                    return;
                }
            }

            obj.CallAddress = address;
            obj.State = NYCommon.CallState.Pause;
            obj.ParseAddress(win);

            //Add to Obj list
            PhysicalProcHelper.AddProcess(obj);

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", "");
            // Handle_Show_Pause shows the pause layout without a ticket and informs the evaluator.
            Handle_Show_Pause(obj, win);
        }

        /// <summary>
        /// 办结&&退登录(N,办结&&退登录)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_NoLoginFinised(string[] cmdList, int address)
        {
            MonitoringManager.Update(address.ToString(), cmdList[0], "0", "", "");

            ProcessObj obj = PhysicalProcHelper.Find(address);
            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);

            if (!ValidWindow(address.ToString(), cmdList[0], win, "NoLoginFinised")) return;
            // ValidProcessObj rejects an address with no ProcessObj, so N needs a prior call,
            // pause, wait, process or login on this caller.
            if (!ValidProcessObj(address.ToString(), cmdList[0], win.WinNumber, obj, "NoLoginFinised")) return;

            // Allowed from Processing, Wait, Pause, Login or Finish; any other state, such as Call
            // or ReCall, is reported as idle and ignored.
            if (obj.State != NYCommon.CallState.Processing && obj.State != NYCommon.CallState.Wait &&
                obj.State != NYCommon.CallState.Pause && obj.State != NYCommon.CallState.Login && obj.State != NYCommon.CallState.Finish)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inidle"));
                Log(address.ToString(), "[NoLoginFinised]:address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"),
                    new object[] { address, obj.State.ToString() });
                return;
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", "");

            // A CallerObj created here is only marked logged out and is not added to CallerHelper.
            CallerObj callerObj = CallerHelper.Find(address);
            if (callerObj == null)
            {
                callerObj = new CallerObj(address);
            }
            callerObj.HasLogin = false;

            devObj.ny_LCDLine1Send(address, LocalizationManager.Get("Unlogged"));

            // The previous state lets Handle_Show_NoLoginFinish send the satisfaction survey only
            // when the caller was Processing.
            NYCommon.CallState prevState = obj.State;
            obj.State = NYCommon.CallState.Finish;
            obj.CallAddress = address;
            obj.ParseAddress(win);

            //Add to Obj list
            PhysicalProcHelper.AddProcess(obj);

            // The database finish inside Handle_Show_NoLoginFinish runs on this thread before its
            // display task is queued; the object is then removed, so the next command on this
            // address starts fresh.
            Handle_Show_NoLoginFinish(obj, win, prevState);

            //移到办结处理里面去
            PhysicalProcHelper.Remove(address);

            //重置评价器
            devObj.ny_Apprisemachine_sendStar(address, 0);
        }

        /// <summary>
        /// 开始办理(S,开始办理，0)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Process(string[] cmdList, int address)
        {
            if (!ValidLogin(address, cmdList[0], "Process")) return;
            // S needs the ticket number as its second field.
            if (!ValidCmd(address.ToString(), cmdList, "Process")) return;

            string queue = cmdList[1];

            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);
            if (!ValidWindow(address.ToString(), cmdList[0], win, "Process")) return;

            ProcessObj obj = PhysicalProcHelper.Find(address);
            // With an existing ProcessObj only the Wait state may start processing, so a hardware
            // call must pass through F first.
            if (obj != null)
            {
                if (obj.State != NYCommon.CallState.Wait)
                {
                    MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, queue, LocalizationManager.Get("Processing"));
                    Log(address.ToString(), "[Process]:address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });
                    return;
                }
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, queue, "");

            if (obj == null)
            {
                //客户端在确认号码之后把本地的记录clear了，然后找个地方重新登录了才发现的。
                //需要到Record记录中确认是否存在
                queuerecordhis h = DBManager.DB_GetQueueRecordHisByQueue(queue);
                if (!ValidQueueRecordHis(address.ToString(), cmdList[0], win.WinNumber, queue, h, "Process")) return;

                // An object rebuilt here has a record but no ServerType, so a later finish takes
                // Handle_Show_Finish's branch without a database update.
                obj = new ProcessObj();
                obj.RecordHis = h;
                obj.Win = win;
            }
            obj.State = NYCommon.CallState.Processing;
            obj.CallAddress = address;
            obj.ParseAddress(win);

            PhysicalProcHelper.AddProcess(obj);

            // The status goes to the database before the display task is queued.
            DBManager.DB_UpdateForProcessed(obj.RecordHis, obj.Win);

            Handle_Show_Process(obj, win);

        }

        /// <summary>
        /// 办理结束(L,办理结束）
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Finised(string[] cmdList, int address)
        {
            if (!ValidLogin(address, cmdList[0], "Finised")) return;

            ProcessObj obj = PhysicalProcHelper.Find(address);
            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);

            if (!ValidWindow(address.ToString(), cmdList[0], win, "Finised")) return;
            if (!ValidProcessObj(address.ToString(), cmdList[0], win.WinNumber, obj, "Finised")) return;

            // Finishing is allowed from Processing, Wait or Pause; for example, finishing straight
            // from Call is refused.
            if (obj.State != NYCommon.CallState.Processing && obj.State != NYCommon.CallState.Wait && obj.State != NYCommon.CallState.Pause)
            {
                MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inidle"));
                Log(address.ToString(), "[Finised]:address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { address, obj.State.ToString() });
                return;
            }

            MonitoringManager.Update(address.ToString(), cmdList[0], win.WinNumber, "", "");
            NYCommon.CallState prevState = obj.State;
            obj.State = NYCommon.CallState.Finish;
            obj.CallAddress = address;
            obj.ParseAddress(win);

            //Add to Obj list
            PhysicalProcHelper.AddProcess(obj);

            // Handle_Show_Finish uses prevState to choose between the satisfaction survey (after
            // Processing) and the work message (after Pause).
            Handle_Show_Finish(obj, win, prevState);

            // Only a finish from Processing starts the caller's rating prompt. The object stays
            // registered until Cmd_Apprise removes it once a rating arrives.
            if (prevState == NYCommon.CallState.Processing) devObj.ny_Apprisemachine_apprise(address);
        }

        /// <summary>
        /// 转移(B,转移，号码或者窗号)
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        /// <param name="toValue"></param>
        /// <param name="toType"></param>
        private static void Cmd_Move(string[] cmdList, int address, int toValue, int toType)
        {
            // toType is compared with character codes: 'N' (78) transfers with mode 1 and 'Q' (81)
            // with mode 2, the same modes Virtual_MoveWin uses for a window number and a window
            // name. Any other value transfers nothing, and toValue is passed as decimal text.
            bool ret = false;
            ProcessObj obj = PhysicalProcHelper.Find(address);

            // Nothing happens without a history record or while a transfer is already under way on
            // this caller.
            if (obj != null && obj.RecordHis != null && (obj.State != NYCommon.CallState.Moving))
            {
                NYCommon.CallState oldStatus = obj.State;
                obj.State = NYCommon.CallState.Moving; //防止“正在转移”的时候，叫号器迷路窗口又发转移命令过来

                string id = obj.RecordHis.ID;

                //文字化
                if (toType == 'N')
                {
                    ret = DBManager.DB_QueueRecordTransfer(id, 1, toValue.ToString());
                }
                else if (toType == 'Q')
                {
                    ret = DBManager.DB_QueueRecordTransfer(id, 2, toValue.ToString());
                }
                if (ret)
                {
                    // Only a successful transfer sends the B acknowledgement.
                    devObj.ny_CallReponse(address, "B");
                }

                System.Threading.Thread.Sleep(3000);//等3秒以保证叫号器该窗口可以接受其它指令
                // The state from before the transfer is restored after the wait, so the object
                // keeps its earlier place in the command flow.
                obj.State = oldStatus;
            }
        }
        /// <summary>
        /// 人员登陆
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="address"></param>
        private static void Cmd_Login(string[] cmdList, int address)
        {
            // With login disabled the caller shows the settingsrequirelogin text and nothing is
            // stored.
            if (!NeedLogin)
            {
                devObj.ny_LCDLine1Send(address, LocalizationManager.Get("settingsrequirelogin"));
                return;
            }

            #region 登录判定

            CallerObj callerObj = CallerHelper.Find(address);
            if (callerObj == null)
            {
                // A CallerObj created here is only stored by AddCaller after a successful login.
                callerObj = new CallerObj(address, false);
            }

            ProcessObj procObj = PhysicalProcHelper.Find(address);
            queuewin win = DBManager.GetPhysicalCallerWin(ServerConfig.Channel, address);

            // An unbound caller shows the unboundwindow text.
            if (!ValidWindow(address.ToString(), cmdList[0], win, "Login"))
            {
                devObj.ny_LCDLine1Send(address, LocalizationManager.Get("unboundwindow"));
                return;
            }

            if (procObj == null)
            {
                //刚开机或者未登录的话，obj为空
                procObj = new ProcessObj();
                procObj.CallAddress = address;
                procObj.State = NYCommon.CallState.None;
                procObj.ParseAddress(win);

                procObj.Win = win;
            }

            // Account and password are fields 2 and 3; a command with fewer than four fields
            // throws here, and PhysicalCall's per-window handler logs it.
            string acc = cmdList[2];
            string psd = cmdList[3];
            queueuser user = DBManager.GetUserByWin(win, acc, psd, NeedLogin);

            procObj.User = user;
            callerObj.User = user;

            // A failed lookup sets the state to None. A new object is not registered, while one
            // that was already registered is changed in place.
            if (user == null)
            {
                Log(address.ToString(), "[Login]: address {0} " + LocalizationManager.Get("passwordisincorrect"), new object[] { address, acc });
                procObj.State = NYCommon.CallState.None;

                callerObj.HasLogin = false;
                devObj.ny_LCDLine1Send(address, LocalizationManager.Get("Loginfailed"));
            }
            else
            {
                // DB_UpdateForLogin must also succeed before the caller counts as logged in. Only
                // then is the CallerObj registered, and ValidLogin looks for it on T, P, F, S and
                // L.
                if (DBManager.DB_UpdateForLogin(acc, psd, user))
                {
                    procObj.State = NYCommon.CallState.Login;

                    callerObj.HasLogin = true;
                    CallerHelper.AddCaller(callerObj);
                    // Device and evaluator messages are best effort; a failure is logged and the
                    // login stands.
                    try
                    {
                        devObj.ny_LCDLine1Send(address, string.Format(LocalizationManager.Get("Jobnumber") + ":{0}", user.Account));
                        devObj.ny_setLoginInfo(address, string.Format(LocalizationManager.Get("Jobnumber") + ":{0}", user.Account));
                        devObj.ny_Apprisemachine_sendStar(address, user.Level);
                        devObj.ny_Apprisemachine_webcome(address);
                        string msg = NYCommon.GetEvaluationMsg_Logon(user.Account, user.Password, procObj.Win.WinNumber);
                        SendToEvaluating(procObj, msg);
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogError(ex);
                    }
                }
                else
                {
                    procObj.State = NYCommon.CallState.None;

                    callerObj.HasLogin = false;
                    devObj.ny_LCDLine1Send(address, LocalizationManager.Get("Loginfailed"));
                }

                //Add to Obj list
                PhysicalProcHelper.AddProcess(procObj);
            }

            #endregion
        }

        /// <summary>
        /// 满意度评价
        /// </summary>
        /// <param name="address"></param>
        /// <param name="pjResult"></param>
        private static void Cmd_Apprise(int address, int pjResult)
        {
            // A rating of 0 or less is ignored. A positive rating is saved on the ticket's history
            // record, and the object is removed, ending this ticket's cycle on the caller.
            if (pjResult > 0)
            {
                ProcessObj obj = PhysicalProcHelper.Find(address);
                if (obj != null)
                {
                    DBManager.DB_UpdateForApprise(obj.RecordHis, pjResult);
                    Log(address.ToString(), "queue={0};pjResult={1}", obj.RecordHis.Queue, pjResult);
                    PhysicalProcHelper.Remove(address);
                }
            }
        }

        /// <summary>
        /// 号码呼叫
        /// </summary>
        private static void Virtual_Call(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            // Software windows are keyed by window number in VirtualProcHelper, not by caller
            // address.
            ProcessObj procObj = VirtualProcHelper.Find(winNumber);

            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);
            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }
            // There is no login check here; VirtualCall has already checked the session.
            if (procObj == null)
            {
                procObj = new ProcessObj();
            }
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            // A window in Call is refused with a state message. This method leaves the window in
            // Wait, so a normal second press goes on to take the next ticket.
            if (procObj.State == NYCommon.CallState.Call)
            {
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inthecall"));
                Log(winNumber, "[Call]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                response.Msg = string.Format(LocalizationManager.Get("Statusis") + "[{0}]，" + LocalizationManager.Get("Donothandle"), procObj.State.ToString());
                return;
            }

            queuerecord record = null;
            lock (_GetTopThread)
            {
                record = DBManager.DB_GetTop(win.WinNumber);
            }

            if (record == null)
            {
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", LocalizationManager.Get("Nonumbercurrently"));
                Log(winNumber, "[Call]: address {0} " + LocalizationManager.Get("Nonumbercurrently"), new object[] { winNumber });
                response.Msg = LocalizationManager.Get("Nonumbercurrently");
                return;
            }

            // The record moves to history under the object's user; an empty result is answered
            // with callrecordexist.
            queuerecordhis h = DBManager.DB_Move2His(record, procObj.User);
            if (!ValidQueueRecordHis(winNumber, cmdList[0], win.WinNumber, record.Queue, h, "Call"))
            {
                response.Msg = LocalizationManager.Get("callrecordexist");
                return;
            }

            // An unknown service type is answered with Businessdoesnotexist after the record has
            // already moved to history.
            queueservertype s = DBManager.GetServerTypeByTypeID(record.TypeID);
            if (!ValidQueueServer(winNumber, cmdList[0], win.WinNumber, record.Queue, h.TypeID, s, "Call"))
            {
                response.Msg = LocalizationManager.Get("Businessdoesnotexist");
                return;
            }

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, record.Queue, "");

            //Record更新
            DBManager.DB_UpdateForCall(h, win);

            procObj.WinNumber = winNumber;
            procObj.ServerType = s;
            procObj.Win = win;
            procObj.RecordHis = h;
            procObj.State = NYCommon.CallState.Call;  //页面演示方便，强行改变状态
            VirtualProcHelper.AddProcess(procObj);

            // The window is registered in Call and then switched straight to Wait, so the next S
            // command is accepted without a separate wait step.
            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", "");

            procObj.State = NYCommon.CallState.Wait;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            response.Success = true;
            // The reply carries the called ticket number in Data.
            response.Data = h.Queue;

            Handle_Show_Call(procObj);
        }

        /// <summary>
        /// 重呼
        /// </summary>
        private static void Virtual_ReCall(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            // cmdList[1] is read before any check, so "P" alone throws, and VirtualCall returns
            // the exception's message.
            string queue = cmdList[1];

            ProcessObj procObj = VirtualProcHelper.Find(winNumber);

            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);
            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            if (procObj == null)
            {
                procObj = new ProcessObj();
            }
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            // A window in ReCall is refused with a state message.
            if (procObj.State == NYCommon.CallState.ReCall)
            {
                MonitoringManager.Update(winNumber, cmdList[0], "0", "", LocalizationManager.Get("Recalling"));
                Log(winNumber, "[ReCall]:  address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                response.Msg = string.Format(LocalizationManager.Get("Statusis") + "[{0}]，" + LocalizationManager.Get("Donothandle"), procObj.State.ToString());
                return;
            }

            queuerecordhis recordHis = null;
            //根据号码找队列里面该表的记录
            queuerecord record = DBManager.DB_TryGetRecordByQueue(queue);
            if (record != null)
            {
                //有必要转换成“recordHis”历史记录统一管理
                recordHis = DBManager.DB_Move2His(record, procObj.User);
                // As in Cmd_ReCall, a still-waiting ticket moves to history first; otherwise its
                // latest history record is used.
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, record.Queue, "");
            }
            else
            {
                //队列里面并没有更多，而是最近叫过号(取出所有的历史表来)
                recordHis = DBManager.DB_GetQueueRecordHisByQueue(queue);
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, queue, "");
            }
            if (!ValidQueueRecordHis(winNumber, cmdList[0], win.WinNumber, queue, recordHis, "ReCall"))
            {
                response.Msg = LocalizationManager.Get("callrecordexist");
                return;
            }

            queueservertype s = DBManager.GetServerTypeByTypeID(recordHis.TypeID);
            if (!ValidQueueServer(winNumber, cmdList[0], win.WinNumber, queue, recordHis.TypeID, s, "ReCall"))
            {
                response.Msg = LocalizationManager.Get("Businessdoesnotexist");
                return;
            }

            // The same limit as the hardware recall: with AllowCallCount 3, an N1 of 4 is refused
            // and reported as [5] against [3].
            if (recordHis.N1 > s.AllowCallCount)
            {
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, queue,
                    string.Format(LocalizationManager.Get("exceedsthelimit") + "[{0}]" + LocalizationManager.Get("timeupto") + "[{1}]" + LocalizationManager.Get("times"),
                    recordHis.N1 + 1, s.AllowCallCount));
                Log(winNumber, "[ReCall]: address {0}" + LocalizationManager.Get("exceedsthelimit") + "[{1}]" + LocalizationManager.Get("timeupto") + "[{2}]" + LocalizationManager.Get("times"),
                    new object[] { winNumber, recordHis.N1 + 1, s.AllowCallCount });
                response.Msg = string.Format(LocalizationManager.Get("exceedsthelimit") + "[{0}]" + LocalizationManager.Get("timeupto") + "[{1}]" + LocalizationManager.Get("times"),
                    recordHis.N1 + 1, s.AllowCallCount);
                return;
            }

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, queue, "");

            // The recall is written to the database before the object changes state.
            DBManager.DB_UpdateForReCall(recordHis, win);

            procObj.WinNumber = winNumber;
            procObj.ServerType = s;
            procObj.Win = win;
            procObj.RecordHis = recordHis;
            procObj.State = NYCommon.CallState.ReCall;  //页面演示方便，强行改变状态
            VirtualProcHelper.AddProcess(procObj);

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", "");

            procObj.State = NYCommon.CallState.Wait;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            response.Success = true;
            // Data echoes the requested ticket.
            response.Data = queue;

            Handle_Show_ReCall(procObj);
        }

        /// <summary>
        /// 暂停叫号
        /// </summary>
        private static void Virtual_Pause(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            ProcessObj procObj = VirtualProcHelper.Find(winNumber);

            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);

            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            if (procObj == null)
            {
                procObj = new ProcessObj();
            }
            else
            {
                // A second pause returns without setting Success or Msg; VirtualCall still adds
                // the time and session.
                if (procObj.State == NYCommon.CallState.Pause)
                {
                    MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", LocalizationManager.Get("Suspended"));
                    Log(winNumber, "[Pause]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                    return;
                }
            }
            procObj.WinNumber = winNumber;
            procObj.State = NYCommon.CallState.Pause;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", "");
            Handle_Show_Pause(procObj, win);
            // Success is set only after the pause display has been queued.
            response.Success = true;
        }

        /// <summary>
        /// 办结&&退登录
        /// </summary>
        private static void Virtual_NoLoginFinised(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            // Monitoring is first updated with window "0", before the window is resolved, and
            // again below with the real number.
            MonitoringManager.Update(winNumber, cmdList[0], "0", "", "");

            ProcessObj procObj = VirtualProcHelper.Find(winNumber);
            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);

            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            // Without an object the request still succeeds. A new Finish-state object is built
            // only to resolve the screen address, the LED_YangBang_BX6Q1 screen is cleared, and
            // norecordsprocessed is returned.
            if (!ValidProcessObj(winNumber, cmdList[0], win.WinNumber, procObj, "NoLoginFinised"))
            {
                procObj = new ProcessObj();
                procObj.State = NYCommon.CallState.Finish;
                procObj.WinNumber = winNumber;
                procObj.ParseAddress(win);

                ClearYangBangLedWindow(procObj.YangBangLedIp);
                response.Success = true;
                response.Msg = LocalizationManager.Get("norecordsprocessed");

                VirtualProcHelper.Remove(procObj);
                return;
            }

            // A state outside this list, for example Call or ReCall, also gets Success along with
            // the state message. The existing object is set to Finish, the screen is cleared, and
            // the object is removed.
            if (procObj.State != NYCommon.CallState.Processing && procObj.State != NYCommon.CallState.Wait &&
                procObj.State != NYCommon.CallState.Pause && procObj.State != NYCommon.CallState.Login && procObj.State != NYCommon.CallState.Finish)
            {
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inidle"));
                Log(winNumber, "[NoLoginFinised]: address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                response.Msg = string.Format(LocalizationManager.Get("Statusis") + "[{0}]，" + LocalizationManager.Get("Donothandle"), procObj.State.ToString());

                procObj.State = NYCommon.CallState.Finish;
                procObj.WinNumber = winNumber;
                procObj.ParseAddress(win);

                ClearYangBangLedWindow(procObj.YangBangLedIp);
                response.Success = true;
                VirtualProcHelper.Remove(procObj);
                return;
            }

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", "");

            NYCommon.CallState prevState = procObj.State;
            procObj.State = NYCommon.CallState.Finish;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            // Unlike the hardware N command, no caller logout is recorded here; the window's
            // object is dropped after the finish display is started.
            Handle_Show_NoLoginFinish(procObj, win, prevState);

            //移到办结处理里面去
            VirtualProcHelper.Remove(winNumber);

            response.Success = true;
        }

        /// <summary>
        /// 开始办理
        /// </summary>
        private static void Virtual_Process(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            // S needs the ticket number as its second field.
            if (!ValidCmd(winNumber, cmdList, "Process"))
            {
                response.Msg = LocalizationManager.Get("Instructionerror");
                return;
            }

            string queue = cmdList[1];

            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);
            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            ProcessObj procObj = VirtualProcHelper.Find(winNumber);
            if (procObj != null)
            {
                // Only a window in Wait may start processing, which is the state Virtual_Call and
                // Virtual_ReCall leave it in.
                if (procObj.State != NYCommon.CallState.Wait)
                {
                    MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, queue, LocalizationManager.Get("Processing"));
                    Log(winNumber, "[Process]:address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                    response.Msg = string.Format(LocalizationManager.Get("Statusis") + "[{0}]，" + LocalizationManager.Get("Donothandle"), procObj.State.ToString());
                    return;
                }
            }

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, queue, "");

            // A missing object is rebuilt from the ticket's history; like the hardware path, it
            // has no ServerType.
            if (procObj == null)
            {
                //客户端在确认号码之后把本地的记录clear了，然后找个地方重新登录了才发现的。
                //需要到Record记录中确认是否存在
                queuerecordhis h = DBManager.DB_GetQueueRecordHisByQueue(queue);
                if (!ValidQueueRecordHis(winNumber, cmdList[0], win.WinNumber, queue, h, "Process"))
                {
                    response.Msg = string.Format(LocalizationManager.Get("callrecordexist"), queue);
                    return;
                }

                procObj = new ProcessObj();
                procObj.RecordHis = h;
                procObj.Win = win;
            }
            // Success is set before the database update, so if that update throws, VirtualCall's
            // catch returns the message with Success already true.
            response.Success = true;
            procObj.State = NYCommon.CallState.Processing;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            DBManager.DB_UpdateForProcessed(procObj.RecordHis, procObj.Win);

            Handle_Show_Process(procObj, win);
        }

        /// <summary>
        /// 办理结束
        /// </summary>
        private static void Virtual_Finised(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            ProcessObj procObj = VirtualProcHelper.Find(winNumber);
            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);

            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            // A missing object, or a state other than Processing, Wait or Pause, still gets
            // Success after the screen is cleared and the window's object is dropped.
            if (!ValidProcessObj(winNumber, cmdList[0], win.WinNumber, procObj, "Finised"))
            {
                procObj = new ProcessObj();
                procObj.State = NYCommon.CallState.Finish;
                procObj.WinNumber = winNumber;
                procObj.ParseAddress(win);

                ClearYangBangLedWindow(procObj.YangBangLedIp);
                response.Success = true;
                response.Msg = LocalizationManager.Get("norecordsprocessed");

                VirtualProcHelper.Remove(procObj);
                return;
            }

            if (procObj.State != NYCommon.CallState.Processing && procObj.State != NYCommon.CallState.Wait && procObj.State != NYCommon.CallState.Pause)
            {
                MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", LocalizationManager.Get("Inidle"));
                Log(winNumber, "[Finised]:address {0} " + LocalizationManager.Get("Statusis") + "[{1}]，" + LocalizationManager.Get("Donothandle"), new object[] { winNumber, procObj.State.ToString() });
                response.Msg = string.Format(LocalizationManager.Get("Statusis") + "[{0}]，" + LocalizationManager.Get("Donothandle"), procObj.State.ToString());

                procObj.State = NYCommon.CallState.Finish;
                procObj.WinNumber = winNumber;
                procObj.ParseAddress(win);

                ClearYangBangLedWindow(procObj.YangBangLedIp);
                response.Success = true;

                VirtualProcHelper.Remove(procObj);
                return;
            }

            MonitoringManager.Update(winNumber, cmdList[0], win.WinNumber, "", "");
            NYCommon.CallState prevState = procObj.State;
            procObj.State = NYCommon.CallState.Finish;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            //Add to Obj list
            VirtualProcHelper.AddProcess(procObj);

            Handle_Show_Finish(procObj, win, prevState);

            // Unlike Cmd_Finised, the object is removed at once, so no later rating is tied to it.
            VirtualProcHelper.Remove(winNumber);
            response.Success = true;
        }

        /// <summary>
        /// 转移
        /// </summary>
        private static void Virtual_MoveWin(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            bool ret = false;
            // Fields are B, ticket, target window number, target window name. All three are read,
            // so fewer than four fields throws before a response is built, and VirtualCall reports
            // the exception message.
            string queue = cmdList[1];
            string toWinNumber = cmdList[2];
            string toWinName = cmdList[3];

            queuerecordhis h = DBManager.DB_GetQueueRecordHisByQueue(queue);
            // Without a history record for the ticket nothing is transferred and Success is false.
            // A target number takes precedence over a name; "B,A012,,Counter" transfers by name
            // because the number field is empty.
            if (h != null)
            {
                //文字化
                if (!string.IsNullOrEmpty(toWinNumber))
                {
                    ret = DBManager.DB_QueueRecordTransfer(h.ID, 1, toWinNumber);
                }
                else if (!string.IsNullOrEmpty(toWinName))
                {
                    ret = DBManager.DB_QueueRecordTransfer(h.ID, 2, toWinName);
                }
            }
            response = new ResponseModel { Success = ret };
        }

        /// <summary>
        /// 等候人员
        /// </summary>
        private static void Virtual_WaitPersons(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();
            response.Success = true;
            // Data holds the waiting count for the requesting window; an unknown window still gets
            // Success with no Data.
            queuewin win = DBManager.GetAllWins().Find(t => t.WinNumber == winNumber);
            if (win != null) response.Data = DBManager.DB_GetWaitPeasonByWinNumber(win.WinNumber);
        }

        /// <summary>
        /// 登陆
        /// </summary>
        private static void Virtual_Login(string[] cmdList, string winNumber, string account, out ResponseModel response)
        {
            response = new ResponseModel();

            #region 登录判定

            queuewin win = DBManager.DB_GetWinByWinNumber(winNumber);

            if (win == null)
            {
                response.Msg = LocalizationManager.Get("WindowCheck");
                return;
            }

            // The password field is optional here: "Q,x,account" passes null, and NeedLogin is
            // passed to GetUserByWin as well.
            queueuser user = DBManager.GetUserByWin(win, cmdList[2], cmdList.Length > 3 ? cmdList[3] : null, NeedLogin);
            if (user == null)
            {
                response.Msg = LocalizationManager.Get("Loginfailed");
                return;
            }

            // A fresh Finish-state object resolves the screen address, the screen is cleared, and
            // VirtualProcHelper.Remove receives that object, so the window starts idle on the
            // display.
            ProcessObj procObj = new ProcessObj();
            procObj.State = NYCommon.CallState.Finish;
            procObj.WinNumber = winNumber;
            procObj.ParseAddress(win);

            ClearYangBangLedWindow(procObj.YangBangLedIp);
            response.Success = true;
            response.Msg = LocalizationManager.Get("norecordsprocessed");

            ClearYangBangLedWindow(procObj.YangBangLedIp);
            VirtualProcHelper.Remove(procObj);

            // account is replaced by the typed account, and the evaluator login message is built
            // from it and the window number.
            account = cmdList[2];
            procObj.User = user;
            string msg = NYCommon.GetEvaluationMsg_Login(account, winNumber);
            SendToEvaluating(procObj, msg);

            response.Success = true;
            // The reply hands out the process-wide session, which later requests must echo while
            // NeedLogin is on.
            response.Session = session;

            #endregion
        }

        private static bool ValidLogin(int address, string cmd, string state)
        {
            // Everything passes while NeedLogin is off. Otherwise a CallerObj marked HasLogin is
            // required, which only Cmd_Login registers, and the device is asked to sign in when it
            // is missing.
            if (NeedLogin)
            {
                CallerObj callerObj = CallerHelper.Find(address);

                if (callerObj == null || !callerObj.HasLogin)
                {
                    MonitoringManager.Update(address.ToString(), cmd, "0", "", LocalizationManager.Get("PagerLogin"));
                    Log(address.ToString(), "[{0}]: address {1} " + LocalizationManager.Get("PagerLogin"), new object[] { state, address });
                    devObj.ny_LCDLine1Send(address, LocalizationManager.Get("pleasesignin"));
                    return false;
                }
            }
            return true;
        }

        private static bool ValidCmd(string address, string[] cmdList, string state)
        {
            // At least two fields with a non-blank second one are required: "S,A012" passes, "S"
            // and "S, " fail, and the whole command is logged.
            if (cmdList.Length < 2 || string.IsNullOrWhiteSpace(cmdList[1]))
            {
                MonitoringManager.Update(address, cmdList[0], "0", "", string.Format(LocalizationManager.Get("pagerinstructionerror") + " {0}", string.Join(",", cmdList)));
                Log(address, "[{0}]: address {1} " + LocalizationManager.Get("pagerinstructionerror") + " {2}", new object[] { state, address, string.Join(",", cmdList) });
                return false;
            }
            return true;
        }

        private static bool ValidWindow(string address, string cmd, queuewin win, string state)
        {
            // Shared by the hardware path (address as text) and the software path (window number);
            // it only records the failure, and each caller builds its own reply.
            if (win == null)
            {
                MonitoringManager.Update(address, cmd, "0", "", LocalizationManager.Get("Pagerunboundwindow"));
                Log(address, "[{0}]: address {1} " + LocalizationManager.Get("Pagerunboundwindow"), new object[] { state, address });
                return false;
            }
            return true;
        }

        private static bool ValidQueueRecordHis(string address, string cmd, string winNumber, string queue, queuerecordhis h, string state)
        {
            // Logs the missing ticket through the callrecordexist text and lets the caller stop.
            if (h == null)
            {
                MonitoringManager.Update(address, cmd, winNumber, queue, string.Format(LocalizationManager.Get("callrecordexist"), queue));
                Log(address, "[{0}]: address {1} " + LocalizationManager.Get("callrecordexist"), new object[] { state, address, queue });
                return false;
            }
            return true;
        }

        private static bool ValidQueueServer(string address, string cmd, string winNumber, string queue, string typeID, queueservertype s, string state)
        {
            // Logs the missing service type with its TypeID and lets the caller stop.
            if (s == null)
            {
                MonitoringManager.Update(address, cmd, winNumber, queue, string.Format(LocalizationManager.Get("Businessdoesnotexist"), typeID));
                Log(address, "[{0}]: address {1} " + LocalizationManager.Get("Businessdoesnotexist"), new object[] { state, address });
                return false;
            }
            return true;
        }

        private static bool ValidProcessObj(string address, string cmd, string winNumber, ProcessObj obj, string state)
        {
            // A missing object is reported as norecordsprocessed; the virtual finish handlers
            // still answer Success after this.
            if (obj == null)
            {
                MonitoringManager.Update(address, cmd, winNumber, "", LocalizationManager.Get("norecordsprocessed"));

                Log(address, "[{0}]: address {1} " + LocalizationManager.Get("norecordsprocessed"), new object[] { state, address });
                return false;
            }
            return true;
        }

        /// <summary>
        /// 发送LED消息
        /// </summary>
        /// <param name="ledaddress"></param>
        /// <param name="typeModel">消息内容布局</param>
        /// <param name="queue"></param>
        /// <param name="winNumber"></param>
        /// <param name="winName"></param>
        /// <param name="name"></param>
        private static void SendToLedWindow(int ledaddress, ScreenTypeModel typeModel,
            string queue = "", string winNumber = "", string winName = "", string name = "")
        {
            // Skips windows without a positive wired-LED address.
            if (ledaddress <= 0) return;
            try
            {
                // LED1 screens get only the first layout line and LED2 screens get both. The LED2
                // pair is sent under _ledObj, so lines from two windows do not interleave; other
                // screen types send nothing here.
                if (ScreenType == NYCommon.ScreenType.LED1)
                {
                    string txt = GetLedFirstLine(typeModel, queue, winNumber, winName, name);
                    devObj.ny_LED_SendContent(ledaddress, 1, txt, 1, 8);
                }
                else if (ScreenType == NYCommon.ScreenType.LED2)
                {
                    string txt1 = GetLedFirstLine(typeModel, queue, winNumber, winName, name);
                    string txt2 = GetLedSecondLine(typeModel, queue, winNumber, winName, name);
                    lock (_ledObj)
                    {
                        devObj.ny_LED_SendContent(ledaddress, 1, txt1, 1, 8);
                        devObj.ny_LED_SendContent(ledaddress, 2, txt2, 1, 8);
                    }

                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 发送杨邦LED消息
        /// </summary>
        /// <param name="yangBangLedIp"></param>
        /// <param name="typeModel">消息内容布局</param>
        /// <param name="queue"></param>
        /// <param name="winNumber"></param>
        /// <param name="winName"></param>
        /// <param name="name"></param>
        [HandleProcessCorruptedStateExceptions]
        private static void SendToYangBangLedWindow_Common(string yangBangLedIp, ScreenTypeModel typeModel, string queue = "", int winNumber = 0, string winName = "", string name = "")
        {
            // Rebuilds the whole screen definition for each message: delete the screen, add it for
            // this IP, add a program with two text areas for the first and second line, send, then
            // delete the local definition again.
            if (ScreenType == NYCommon.ScreenType.LED_YangBang_BX6Q1 && !string.IsNullOrWhiteSpace(yangBangLedIp))
            {
                #region 删除显示屏参数(每一次发送内容之前删除之前的显示屏未知参数信息 可以保证不会因为显示屏信息遗留导致无法正常发送显示信息)

                int screen_ID = 1;
                int area_index = 0;
                int program_index = 0;
                try
                {
                    int ret = LEDEngine.LED_Yangbang.DeleteScreen(screen_ID);

                    #region 排除中间件偶尔不响应DeleteScreen 以及AddScreen的问题(使用TRY CACTH的方式)

                    try
                    {
                        // An exception from AddScreen is swallowed so the sequence continues; ret
                        // then still holds the DeleteScreen result, and that is the code logged
                        // next.
                        ret = LEDEngine.LED_Yangbang.AddScreen(358, screen_ID, 2, 248, 64, 4, 1, 0, 0, 0, 0, 0, "", 57600, yangBangLedIp, 5005, 0, 0, "", "", "", 6055, "ledadmin", "", "", 5005, "", 8120, "", "D:\\ScreenStatus.ini");
                    }
                    catch (Exception)
                    {
                    }
                    #endregion

                    #region 初始化显示屏参数

                    Log("0", "[YangBang]: AddScreen " + LEDEngine.LED_Yangbang.GetErrorMessage(ret));

                    ret = LEDEngine.LED_Yangbang.SendScreenInfo(screen_ID, 0xa2ff, 0);
                    ret = LEDEngine.LED_Yangbang.AddScreenProgram(screen_ID, 0, 0, 65535, 11, 26, 2011, 11, 26, 1, 1, 1, 1, 1, 1, 1, 0, 0, 23, 59);
                    Log("0", "[YangBang]: AddScreenProgram " + LEDEngine.LED_Yangbang.GetErrorMessage(ret));

                    string firstStr = GetLedFirstLine(typeModel, queue, winNumber.ToString(), winName, name);
                    ret = LEDEngine.LED_Yangbang.AddScreenProgramBmpTextArea(screen_ID, 0, 0, 0, 248, 32);
                    Log("0", "[YangBang]: AddScreenProgramBmpTextArea " + LEDEngine.LED_Yangbang.GetErrorMessage(ret));
                    ret = LEDEngine.LED_Yangbang.AddScreenProgramAreaBmpTextText(screen_ID, 0, area_index, firstStr, 1, 1, "宋体", 19, 0, 255, 2, 1, 0);

                    string secondStr = GetLedSecondLine(typeModel, queue, winNumber.ToString(), winName, name);
                    ret = LEDEngine.LED_Yangbang.AddScreenProgramBmpTextArea(screen_ID, 0, 0, 32, 248, 32);
                    ret = LEDEngine.LED_Yangbang.AddScreenProgramAreaBmpTextText(screen_ID, 0, area_index + 1, secondStr, 1, 1, "宋体", 19, 0, 255, 2, 1, 0);
                    ret = LEDEngine.LED_Yangbang.SendScreenInfo(screen_ID, 0xa1f0, 0);

                    Log("0", "[YangBang]: SEND_CMD " + LEDEngine.LED_Yangbang.GetErrorMessage(ret));
                    // Deleting after the send leaves no screen defined between calls, so the next
                    // call starts from the same point.
                    ret = LEDEngine.LED_Yangbang.DeleteScreen(screen_ID);
                    Log("0", "[YangBang]: Text " + LEDEngine.LED_Yangbang.GetErrorMessage(ret));

                    #endregion
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                #endregion
            }

        }

        //至于为什么使用HandleProcessCorruptedStateExceptions属性来处理异常，
        //是因为LED_Yangbang.dll中有一些外部方法，会出现一些无法捕捉的异常。
        //捕捉的异常典型有：StackOverflowException和AccessViolationException。

        /// <summary>
        /// 发送杨邦LED消息
        /// </summary>
        /// <param name="yangBangLedIp"></param>
        /// <param name="typeModel">消息内容布局</param>
        /// <param name="queue"></param>
        /// <param name="winNumber"></param>
        /// <param name="winName"></param>
        /// <param name="name"></param>
        [HandleProcessCorruptedStateExceptions]
        public static void SendToYangBangLedWindow(string yangBangLedIp, ScreenTypeModel typeModel, string queue = "", string winNumber = "0", string winName = "", string name = "")
        {
            // Both lines go through Log, so they appear only while logEnable is on.
            Log("0", "[LED]ScreenType:{0}", ScreenType.ToString());
            Log("0", "[LED]yangBangLedIp:{0}", yangBangLedIp);

            if (ScreenType == NYCommon.ScreenType.LED_YangBang_BX6Q1 && !string.IsNullOrWhiteSpace(yangBangLedIp))
            {
                // ClearYangBangLedWindow takes the same lock, so a clear never runs in the middle
                // of a send and two sends never share one library session.
                lock (_ledThreadObj)
                {
                    try
                    {
                        #region 初始化动态区域

                        // Each library call has its own try so one failure does not stop the later
                        // steps. When a call throws, ret keeps the previous step's code, and that
                        // is what GetErrorMessage reports.
                        try
                        {
                            LEDEngine.LED_Yangbang_Dynamic.Initialize();
                        }
                        catch { }

                        #endregion

                        int screen_ID = 1;
                        int area_index = 0;
                        int ret = 0;
                        string msg = "";

                        //添加显示屏
                        #region 添加显示屏信息
                        try
                        {
                            ret = LEDEngine.LED_Yangbang_Dynamic.AddScreen_Dynamic(358, screen_ID, 2, 192, 64, 4, 2,
                                "com1", 57600, yangBangLedIp, 5005, 0, 0, "", "", "", 6055,
                                "", "", "");
                        }
                        catch { }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]AddScreen_Dynamic:{0}", msg);


                        #endregion
                        //删除显示屏上区域
                        #region 删除显示屏上之前遗留的区域信息(防止将之前的区域遗留下来 导致无法正常播放)

                        //区域的坐标
                        int x1 = 0;
                        // The two dynamic areas are stacked: area 0 at y 0 and area 1 at y 32,
                        // each 192 wide and 32 high.
                        int y1 = 0;
                        int width1 = 192;
                        int height1 = 32;

                        int x2 = 0;
                        int y2 = 32;
                        int width2 = 192;
                        int height2 = 32;

                        try
                        {
                            // Areas left from earlier sends are deleted before the new ones are
                            // added.
                            ret = LEDEngine.LED_Yangbang_Dynamic.SendDeleteDynamicAreasCommand(screen_ID, 1, "");
                        }
                        catch { }

                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]SendDeleteDynamicAreasCommand:{0}", msg);

                        #endregion
                        //添加动态区域

                        #region 添加动态区域（设置动态区域的坐标 宽和高 以及底色)

                        //自动换行改0
                        try
                        {
                            ret = LEDEngine.LED_Yangbang_Dynamic.AddScreenDynamicArea
                                (screen_ID, 0, 0, 10, 0, "", 1, x1, y1, width1, height1,
                                255, 0, 255, 1, 6, 1);

                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]AddScreenDynamicArea:{0}", msg);

                        try
                        {
                            ret = LEDEngine.LED_Yangbang_Dynamic.AddScreenDynamicArea
                               (screen_ID, 1, 0, 10, 0, "", 1, x2, y2, width2, height2,
                               255, 0, 255, 1, 6, 1);
                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]AddScreenDynamicArea:{0}", msg);
                        #endregion
                        //添加动态区域的文本内容
                        #region 添加动态区域中显示的文字内容（设置文字的样式)

                        string firstStr = GetLedFirstLine(typeModel, queue, winNumber, winName, name);
                        // Area 0 gets the layout's first line and area 1 its second, both in the
                        // layout's FontSize.
                        string secondtStr = GetLedSecondLine(typeModel, queue, winNumber, winName, name);

                        //添加文字区域
                        #region 添加动态区域中文本信息
                        //false 不自动换行;0 左对齐 ;0表示静止
                        try
                        {
                            ret = LEDEngine.LED_Yangbang_Dynamic.AddScreenDynamicAreaText(screen_ID, 0, firstStr,
                            0, 1, "宋体", typeModel.FontSize, 0, 65535, 2, 8, 5);
                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]AddScreenDynamicAreaText:{0}", msg);

                        try
                        {
                            ret = LEDEngine.LED_Yangbang_Dynamic.AddScreenDynamicAreaText(screen_ID, 1, secondtStr,
                            0, 1, "宋体", typeModel.FontSize, 0, 65535, 2, 8, 5);
                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]AddScreenDynamicAreaText:{0}", msg);

                        #endregion
                        #endregion
                        //发送动态区域的设定信息 即发送之前的设定项信息(该方法里面所有的参数都是由前面的步骤设定好的)
                        #region 发送动态区域之前的设置已到显示屏中

                        try
                        {
                            // The list "0,1" sends both areas in one command.
                            ret = LEDEngine.LED_Yangbang_Dynamic.SendDynamicAreasInfoCommand(screen_ID, 0, "0,1");
                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                        Log("0", "[LED]SendDynamicAreasInfoCommand:{0}", msg);

                        #endregion

                        #region 取消初始化动态区域

                        try
                        {
                            // Ends the session opened at the start; every send and every clear
                            // opens and closes its own.
                            LEDEngine.LED_Yangbang_Dynamic.Uninitialize();
                        }
                        catch (Exception er)
                        {
                            Queue.Helper.NTrace.LogAppError(App.AppName, er);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Queue.Helper.NTrace.LogAppError(App.AppName, ex);
                    }
                }
            }

        }

        /// <summary>
        /// 清除杨邦LED显示
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void ClearYangBangLedWindow(string yangBangLedIp)
        {
            if (ScreenType == NYCommon.ScreenType.LED_YangBang_BX6Q1 && !string.IsNullOrWhiteSpace(yangBangLedIp))
            {
                // Runs on a new task without a semaphore slot, so callers return at once; the
                // clear still waits for _ledThreadObj behind any send in progress.
                Task.Factory.StartNew(() =>
                {
                    lock (_ledThreadObj)
                    {
                        try
                        {
                            #region 初始化动态区域

                            try
                            {
                                LEDEngine.LED_Yangbang_Dynamic.Initialize();
                            }
                            catch { }

                            #endregion

                            int screen_ID = 1;
                            int ret = 0;
                            string msg = "";
                            try
                            {
                                ret = LEDEngine.LED_Yangbang_Dynamic.AddScreen_Dynamic(358, screen_ID, 2, 192, 64, 4, 2,
                                                        "com1", 57600, yangBangLedIp, 5005, 0, 0, "", "", "", 6055,
                                                        "", "", "");
                            }
                            catch { }
                            msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);
                            Log("0", "[LED]AddScreen_Dynamic:{0}", msg);

                            try
                            {
                                // Clearing only deletes the dynamic areas, and no text is sent;
                                // every failure in this task is swallowed without logging.
                                ret = LEDEngine.LED_Yangbang_Dynamic.SendDeleteDynamicAreasCommand(screen_ID, 1, "");
                            }
                            catch { }
                            msg = LEDEngine.LED_Yangbang_Dynamic.GetErrorMessage("", ret);

                            Log("0", "[LED]SendDeleteDynamicAreasCommand:{0}", msg);

                            #region 取消初始化动态区域

                            try
                            {
                                LEDEngine.LED_Yangbang_Dynamic.Uninitialize();
                            }
                            catch { }
                            #endregion
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 发语音至LCD显示器
        /// </summary>
        /// <param name="lcdPlayerID"></param>
        /// <param name="msg"></param>
        private static void SendToLcdWindow(string lcdPlayerID, string msg)
        {
            try
            {
                // A blank player id is logged (while logEnable is on) and nothing is sent.
                if (string.IsNullOrWhiteSpace(lcdPlayerID))
                {
                    Log("0", "[Info]: lcdPlayerID is Empty");
                    return;
                }

                // The player id is resolved to an IP through GarteTix; when no IP comes back, only
                // a log line is written.
                string lcdWinIp = GarteTix.TryGetIP(lcdPlayerID);
                if (!string.IsNullOrWhiteSpace(lcdWinIp))
                {
                    NTrace.LogAppMessage(App.AppName, "SendToLcdSynthesize.lcdWinIP={0},msg={1}", lcdWinIp, msg);
                    UDPManager.SendMsg(lcdWinIp, msg);
                }
                else
                {
                    Log("0", "[Info]: lcdWinIP is Empty");
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 发送至通过屏
        /// </summary>
        /// <param name="msg"></param>
        private static void SendToThroughScreen(string msg)
        {
            NTrace.LogAppMessage(App.AppName, "SendToThroughScreen.msg=" + msg);
            try
            {
                // The third comma field of msg is matched against App.ThroughScreenCode, a
                // "|"-separated list of "playerId$dev1,dev2" entries. With "p1$a,b|p2$c" and a
                // third field "B", the case-insensitive match sends the message to p1's IP on
                // App.ThroughScreenPort.
                var array = msg.Split(',');
                if (array.Length > 2 && !string.IsNullOrWhiteSpace(array[2]))
                {
                    string name = array[2];
                    string[] codes = App.ThroughScreenCode.Split('|');
                    foreach (string code in codes)
                    {
                        string[] oneCode = code.Split('$');

                        string playerId = oneCode[0];
                        // An entry without '$' throws here; the catch logs it, and later entries
                        // are not checked.
                        string[] devices = oneCode[1].Split(',');
                        foreach (string device in devices)
                        {
                            if (device.ToLower() == name.ToLower())
                            {
                                string ip = GarteTix.TryGetIP(playerId);
                                if (!string.IsNullOrWhiteSpace(ip))
                                {
                                    NTrace.LogAppMessage(App.AppName, "UDPManager.SendMsg(ip, App.ThroughScreenPort, msg);" + "ip=" + ip + ";port=" + App.ThroughScreenPort + ";msg=" + msg);
                                    UDPManager.SendMsg(ip, App.ThroughScreenPort, msg);
                                }
                                // Each entry sends at most once, but several entries can list the
                                // same name, and each of them sends.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 发语音至LCD显示器
        /// </summary>
        /// <param name="lcdPlayerIDs"></param>
        /// <param name="msg"></param>
        private static void SendToLcdSynthesize(List<string> lcdPlayerIDs, string msg)
        {
            try
            {
                // A null or empty list sends nothing; ids that resolve to no IP are skipped
                // without a log line.
                if (lcdPlayerIDs == null || lcdPlayerIDs.Count < 1)
                {
                    return;
                }

                foreach (string playerID in lcdPlayerIDs)
                {
                    string lcdShowIp = GarteTix.TryGetIP(playerID);
                    if (!string.IsNullOrWhiteSpace(lcdShowIp))
                    {
                        NTrace.LogAppMessage(App.AppName, "SendToLcdSynthesize.lcdShowIp={0},msg={1}", lcdShowIp, msg);
                        UDPManager.SendMsg(lcdShowIp, msg);
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 发送到评价器
        /// 此种情况ip和端口在之前程序在数据库中已拼接(192.168.1.1:1002),所以需要进行拆分操作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        private static void SendToEvaluating(ProcessObj obj, string msg)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(obj.EvaluatingAddress))
                {
                    string ip = "";
                    string port = "";

                    // EvaluatingAddress is either "ip:port" or a bare IP, which gets port 6107. A
                    // non-numeric port makes Convert.ToInt32 throw; the catch logs it, and the LCD
                    // send below is skipped too.
                    var str = obj.EvaluatingAddress.Split(':');
                    if (str.Length > 1)
                    {
                        ip = str[0];
                        port = str[1];
                    }
                    //兼容处理
                    else if (str.Length == 1)
                    {
                        ip = str[0];
                        port = 6107.ToString();
                    }

                    if (!string.IsNullOrWhiteSpace(ip) && !string.IsNullOrWhiteSpace(port))
                    {
                        NTrace.LogAppMessage(App.AppName, "SendToEvaluating.ip={0},port={1},msg={2}", ip, port, msg);
                        UDPManager.SendMsgToEvaluating(ip, Convert.ToInt32(port), msg);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(obj.EvaluatingComport))
                {
                    // 暂时不使用串口发送
                }
                // Separately from the evaluator address, a window with an LCD player also gets the
                // message on that player's IP at port 6107.
                if (!string.IsNullOrWhiteSpace(obj.LcdPlayerId))
                    UDPManager.SendMsgToEvaluating(GarteTix.TryGetIP(obj.LcdPlayerId), 6107, msg);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 获取LED屏第一行文本
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="ticket"></param>
        /// <param name="win"></param>
        /// <param name="winName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetLedFirstLine(ScreenTypeModel mode, string ticket, string win,
            string winName, string name)
        {
            // Placeholders are replaced literally and case-sensitively: First "{ticket} to
            // {window}" with ticket A012 and win 3 gives "A012 to 3". A null value removes its
            // placeholder, and a null layout throws into the caller's catch.
            return mode.First
                .Replace(Ticket, ticket)
                .Replace(Window, win)
                .Replace(WindowName, winName)
                .Replace(Name, name);
        }

        /// <summary>
        /// 获取LED屏第二行文本
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="ticket"></param>
        /// <param name="win"></param>
        /// <param name="winName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetLedSecondLine(ScreenTypeModel mode, string ticket, string win,
            string winName, string name)
        {
            // The same substitution, applied to the layout's Second template.
            return mode.Second
                .Replace(Ticket, ticket)
                .Replace(Window, win)
                .Replace(WindowName, winName)
                .Replace(Name, name);
        }

        private static void Log(string address, string msg, params object[] objs)
        {
            // Writes only while logEnable is on, and then for an empty address, for any address
            // when logAddressRange is blank, or when the address appears in the comma-separated
            // range. Range "3,5" logs address "5" but not "15", and the LED messages logged under
            // "0" need "0" in the range.
            if (logEnable)
            {
                if (string.IsNullOrEmpty(address) ||
                    string.IsNullOrWhiteSpace(logAddressRange) ||
                    logAddressRange.Split(',').Contains(address))
                {
                    NTrace.LogMessage(msg, objs);
                }
            }
        }

        private static void ReceiveLog(RequestModel request)
        {
            try
            {
                string cmdName = "";
                if (!string.IsNullOrWhiteSpace(request.Cmd))
                {
                    // The letter is mapped to a localized name only for the debug line; an unknown
                    // letter logs an empty name, and a logging failure never affects the request.
                    switch (request.Cmd[0].ToString().ToUpper())
                    {
                        //Call
                        case "T":
                            cmdName = LocalizationManager.Get("call");
                            break;

                        //ReCall
                        case "P":
                            cmdName = LocalizationManager.Get("Specialcallorrecall");
                            break;

                        //Wait
                        case "F":
                            cmdName = LocalizationManager.Get("wait");
                            break;

                        //Pause
                        case "E":
                            cmdName = LocalizationManager.Get("timeout");
                            break;

                        //Finished(No user login)
                        case "N":
                            cmdName = LocalizationManager.Get("idlenotlogin");
                            break;

                        //Process
                        case "S":
                            cmdName = LocalizationManager.Get("Inprocess");
                            break;

                        //Finished
                        case "L":
                            cmdName = LocalizationManager.Get("idlelogin");
                            break;

                        //Move
                        case "B":
                            cmdName = LocalizationManager.Get("Transfer");
                            break;

                        //Login
                        case "Q":
                            cmdName = LocalizationManager.Get("login");
                            break;
                    }
                }

                logger.Debug("[" + LocalizationManager.Get("Receivemessage") + "][{0}][{1}]:{2}", request.WinNumber, cmdName, JsonConvert.SerializeObject(request));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void SendLog(string winNumber, ResponseModel response)
        {
            try
            {
                // Logs the full serialized response for the window; a serialization failure is
                // logged and otherwise ignored.
                logger.Debug("[" + LocalizationManager.Get("Returnmessage") + "][{0}]:{1}", winNumber, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void Handle_Show_Call(ProcessObj process)
        {
            // The slot is taken on the calling thread, the polling thread for hardware, so with
            // ten outputs pending, polling waits until a task finishes.
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    queuerecordhis recordHis = process.RecordHis;
                    queuewin win = process.Win;
                    // Every output is tried in turn: the wired LED, the dynamic LED, the window's
                    // LCD player, the pass-through screens, the extra LCD players, then the
                    // evaluator.
                    SendToLedWindow(process.LedAddress, ScreenType_Call, recordHis.Queue, win.WinNumber, win.WinName, recordHis.CustomName);
                    SendToYangBangLedWindow(process.YangBangLedIp, ScreenType_Call, recordHis.Queue, win.WinNumber, win.WinName, recordHis.CustomName);
                    // The LCD message uses the window name when one is set, otherwise the number.
                    string msg = NYCommon.GetMsg_Call(recordHis.CustomName, win.WinNumber, recordHis.Queue, "0", getAlias(win.WinNumber, win.WinName));
                    SendToLcdWindow(process.LcdPlayerId, msg);
                    SendToThroughScreen(msg);
                    SendToLcdSynthesize(process.LcdShowPlayerIDs, msg);

                    //评价器通知
                    string evaluationMsg = NYCommon.GetEvaluationMsg_Work();
                    SendToEvaluating(process, evaluationMsg);
                    // With TTS the filled text is queued VoiceTimes times for Player_Thread, which
                    // plays the entries at least eight seconds apart; otherwise PlayMusic.Play
                    // runs here. In the TTS text {winname} gets the raw WinName, which can be
                    // empty.
                    for (int i = 0; i < VoiceTimes; i++)
                    {
                        if (IsTTS)
                        {
                            lock (playerMusics) playerMusics.Add(VoiceFormat.Trim().ToLower()
                                    .Replace(Ticket, recordHis.Queue)
                                    .Replace(Window, win.WinNumber)
                                    .Replace("{winname}", win.WinName)
                                    .Replace(Name, recordHis.CustomName));
                        }
                        else PlayMusic.Play(VoiceFormat, recordHis.Queue, win.WinNumber, getAlias(win.WinNumber, win.WinName), recordHis.CustomName, VoiceInterval, DingType, VoiceType);
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private static void Handle_Show_Process(ProcessObj process, queuewin win)
        {
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Processing shows the Work layout with the ticket and sends the process
                    // message to the LCD and pass-through screens. No voice, extra LCD players or
                    // evaluator message are involved.
                    SendToLedWindow(process.LedAddress, ScreenType_Work, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                    SendToYangBangLedWindow(process.YangBangLedIp, ScreenType_Work, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                    string msg = NYCommon.GetMsg_Process(process.RecordHis.CustomName, win.WinNumber, process.RecordHis.Queue, getAlias(win.WinNumber, win.WinName));
                    SendToLcdWindow(process.LcdPlayerId, msg);
                    SendToThroughScreen(msg);
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private static void Handle_Show_Pause(ProcessObj process, queuewin win)
        {
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The Pause layout is shown with an empty ticket and name, and the evaluator
                    // then gets the pause message.
                    SendToLedWindow(process.LedAddress, ScreenType_Pause, "", win.WinNumber, win.WinName);
                    SendToYangBangLedWindow(process.YangBangLedIp, ScreenType_Pause, "", win.WinNumber, win.WinName);
                    string msg = NYCommon.GetMsg_Pause("", win.WinNumber, getAlias(win.WinNumber, win.WinName));
                    SendToLcdWindow(process.LcdPlayerId, msg);
                    SendToThroughScreen(msg);

                    //评价器通知
                    string evaluationMsg = NYCommon.GetEvaluationMsg_Pause();
                    SendToEvaluating(process, evaluationMsg);
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private static void Handle_Show_Finish(ProcessObj process, queuewin win, NYCommon.CallState oldState)
        {
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // With both a record and a service type, the finish is written to the database
                    // inside this task, the LEDs get the Work layout with the finished ticket, and
                    // the other screens get the delete message.
                    if (process.RecordHis != null && process.ServerType != null)
                    {
                        DBManager.DB_UpdateForFinish(process.RecordHis, process.Win);
                        string delMsg = NYCommon.GetMsg_Del(process.RecordHis.CustomName, win.WinNumber.ToString(), process.RecordHis.Queue,
                            getAlias(win.WinNumber, win.WinName));
                        SendToLedWindow(process.LedAddress, ScreenType_Work, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                        SendToYangBangLedWindow(process.YangBangLedIp, ScreenType_Work, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                        SendToLcdWindow(process.LcdPlayerId, delMsg);
                        SendToThroughScreen(delMsg);
                        SendToLcdSynthesize(process.LcdShowPlayerIDs, delMsg);

                        //满意度评价开始
                        if (oldState == NYCommon.CallState.Processing)
                        {
                            string pjType = "";
                            if (!string.IsNullOrWhiteSpace(process.ServerType.C1))
                            {
                                pjType = process.ServerType.C1;
                            }
                            else
                            {
                                pjType = process.ServerType.TypeID;
                            }
                            //满意度调查
                            string evaluationMsg = NYCommon.GetEvaluationMsg_Evaluation(process.RecordHis.Queue, process.RecordHis.WinID);
                            // After processing, the evaluator gets the survey message built from
                            // the ticket and the record's window id; after a pause it gets the
                            // work message instead.
                            SendToEvaluating(process, evaluationMsg);
                        }
                        //评价器通知
                        if (oldState == NYCommon.CallState.Pause)
                        {
                            string evaluationMsg = NYCommon.GetEvaluationMsg_Work();
                            SendToEvaluating(process, evaluationMsg);
                        }
                    }
                    else
                    {
                        // Without a record or service type, for example an object rebuilt by a
                        // process command, nothing is written to the database. The wired LED shows
                        // the Free layout, the dynamic LED is cleared, and the evaluator gets the
                        // work message.
                        string delMsg = NYCommon.GetMsg_Del("", win.WinNumber.ToString(), "", getAlias(win.WinNumber, win.WinName));
                        SendToLedWindow(process.LedAddress, ScreenType_Free, "", win.WinNumber, win.WinName);
                        ClearYangBangLedWindow(process.YangBangLedIp);
                        SendToLcdWindow(process.LcdPlayerId, delMsg);
                        SendToThroughScreen(delMsg);
                        SendToLcdSynthesize(process.LcdShowPlayerIDs, delMsg);
                        string evaluationMsg = NYCommon.GetEvaluationMsg_Work();
                        SendToEvaluating(process, evaluationMsg);
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private static void Handle_Show_ReCall(ProcessObj process)
        {
            semaphore.WaitOne();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    queuewin win = process.Win;
                    queuerecordhis recordHis = process.RecordHis;
                    // Recall reuses the call message and the Call layout, so the screens show it
                    // the same way as a first call.
                    string msg = NYCommon.GetMsg_Call(recordHis.CustomName, win.WinNumber.ToString(), recordHis.Queue, "0", getAlias(win.WinNumber, win.WinName));
                    SendToLedWindow(process.LedAddress, ScreenType_Call, recordHis.Queue, win.WinNumber, win.WinName, recordHis.CustomName);
                    SendToYangBangLedWindow(process.YangBangLedIp, ScreenType_Call, recordHis.Queue, win.WinNumber, win.WinName, recordHis.CustomName);
                    SendToLcdWindow(process.LcdPlayerId, msg);
                    SendToThroughScreen(msg);
                    SendToLcdSynthesize(process.LcdShowPlayerIDs, msg);

                    //评价器通知
                    string evaluationMsg = NYCommon.GetEvaluationMsg_Work();
                    SendToEvaluating(process, evaluationMsg);

                    // Voice is queued or played exactly as in Handle_Show_Call.
                    for (int i = 0; i < VoiceTimes; i++)
                    {
                        if (IsTTS)
                        {
                            lock (playerMusics) playerMusics.Add(VoiceFormat.Trim().ToLower()
                                .Replace(Ticket, recordHis.Queue).Replace(Window, win.WinNumber).Replace("{winname}", win.WinName).Replace(Name, recordHis.CustomName));
                        }
                        else PlayMusic.Play(VoiceFormat, recordHis.Queue, win.WinNumber, getAlias(win.WinNumber, win.WinName), recordHis.CustomName, VoiceInterval, DingType, VoiceType);
                    }
                }
                catch (Exception ex)
                {
                    NTrace.LogError(ex);
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private static void Handle_Show_NoLoginFinish(ProcessObj process, queuewin win, NYCommon.CallState oldState)
        {
            // The logout message goes to the evaluator on the calling thread, before either branch
            // runs.
            string msg = NYCommon.GetEvaluationMsg_Logout();
            SendToEvaluating(process, msg);

            if (process.RecordHis != null && process.ServerType != null)
            {
                // Unlike Handle_Show_Finish, the database finish runs on the calling thread before
                // a slot is taken, and both branches show the Free layout.
                DBManager.DB_UpdateForFinish(process.RecordHis, process.Win);
                string delMsg = NYCommon.GetMsg_Del(process.RecordHis.CustomName, win.WinNumber, process.RecordHis.Queue, getAlias(win.WinNumber, win.WinName));
                semaphore.WaitOne();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        SendToLedWindow(process.LedAddress, ScreenType_Free, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                        SendToYangBangLedWindow(process.YangBangLedIp,  ScreenType_Free, process.RecordHis.Queue, win.WinNumber, win.WinName, process.RecordHis.CustomName);
                        SendToLcdWindow(process.LcdPlayerId, delMsg);
                        SendToThroughScreen(delMsg);
                        SendToLcdSynthesize(process.LcdShowPlayerIDs, delMsg);

                        //满意度评价开始
                        if (oldState == NYCommon.CallState.Processing)
                        {
                            string pjType = "";
                            if (!string.IsNullOrWhiteSpace(process.ServerType.C1))
                            {
                                pjType = process.ServerType.C1;
                            }
                            else
                            {
                                pjType = process.ServerType.TypeID;
                            }

                            //满意度调查
                            string evaluationMsg = NYCommon.GetEvaluationMsg_Evaluation(process.RecordHis.Queue, process.RecordHis.WinID);
                            SendToEvaluating(process, evaluationMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError(App.AppName, ex);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });
            }
            else
            {
                //表示已经办结了
                string delMsg = NYCommon.GetMsg_Del(string.Empty, win.WinNumber, "", win.WinName);
                // This branch passes the raw WinName instead of getAlias, so a window without a
                // name sends an empty name.
                semaphore.WaitOne();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        SendToLedWindow(process.LedAddress, ScreenType_Free, "", win.WinNumber, win.WinName);
                        SendToYangBangLedWindow(process.YangBangLedIp,  ScreenType_Free, "", win.WinNumber, win.WinName);
                        SendToLcdWindow(process.LcdPlayerId, delMsg);
                        SendToThroughScreen(delMsg);
                        SendToLcdSynthesize(process.LcdShowPlayerIDs, delMsg);
                        string evaluationMsg = NYCommon.GetEvaluationMsg_Work();
                        SendToEvaluating(process, evaluationMsg);
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError(App.AppName, ex);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });
            }
        }

        private static string getAlias(string winNumber, string winName)
        {
            // The window name wins; a null or empty name falls back to the number, so ("3", "")
            // gives "3".
            if (!string.IsNullOrEmpty(winName)) return winName;
            return winNumber;
        }

        #endregion 方法
    }
}
