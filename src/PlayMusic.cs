/*
 * Queues spoken announcements as lists of WAV file paths and plays them in order on a background
 * worker thread through the Windows PlaySound API. A Play overload maps the voice type to a
 * language and builds a list: an optional chime, then spoken segments resolved to files under the
 * Music folder. It enqueues that list under a lock it shares with the worker. The worker started
 * by StartThread wakes every second, takes at most one list under the same lock, and plays each
 * file synchronously, sleeping each item's interval after it. Name text is split into the shortest
 * file names found on disk, and queue numbers are voiced one character at a time; missing folders
 * clear CanUseMusic and missing files are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Queue.Helper;
using TelreBex;
using System.Runtime.InteropServices;
using System.Threading;

namespace TelreBex
{
    public static class PlayMusic
    {
        #region 定义导入API参数部分
        /// <summary>
        /// Flag values passed to PlaySound. Playback combines SND_FILENAME, which marks the first
        /// argument as a file path, with SND_SYSTEM. Because SND_SYNC is zero, leaving out
        /// SND_ASYNC makes each PlaySound call return only after the sound finishes.
        /// </summary>
        public const int SND_FILENAME = 0x00020000;
        public const int SND_ASYNC = 0x0001;
        public const int SND_SYNC = 0x0000;
        public const int SND_SYSTEM = 0x00200000;

        /// <summary>
        /// Win32 entry point in winmm.dll; hmod is passed as 0 because sounds are loaded from
        /// files, not from module resources.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        public static extern bool PlaySound(string pszSound, int hmod, int fdwSound);
        #endregion

        #region "成员"
        /// <summary>
        /// Lock shared by the worker and both Play overloads; it guards playerList and, through the
        /// Play paths, the shared listNameFile buffer.
        /// </summary>
        private static object _obj = new object();
        /// <summary>
        /// FIFO of pending announcements, each entry a List&lt;VoiceModel&gt; built by one Play
        /// call; the worker casts dequeued items back to that type.
        /// </summary>
        private static System.Collections.Queue playerList = new System.Collections.Queue();
        private static Thread playerThread = null;

        /// <summary>
        /// Scratch result list that IsFileExist fills during a name lookup and GetMusicFile_ByName
        /// returns. It is cleared at the start of every lookup, so callers copy its contents before
        /// the next lookup, as GetPlayItems and Play do.
        /// </summary>
        private static List<string> listNameFile = new List<string>();
        #endregion

        private static bool canUseMusic = true;

        public static bool CanUseMusic
        {
            get { return canUseMusic; }
            private set { canUseMusic = value; }
        }

        #region "timer"
        /// <summary>
        /// Aborts any worker already running before creating a new one, so the call leaves a single
        /// worker; the new thread runs CB_Thread in a single-threaded apartment.
        /// </summary>
        public static void StartThread()
        {
            if (playerThread != null)
            {
                playerThread.Abort();
                playerThread = null;
            }
            NTrace.LogAppMessage(App.AppName, "SoundService is starting...");
            playerThread = new Thread(new ParameterizedThreadStart(CB_Thread));
            playerThread.SetApartmentState(ApartmentState.STA);
            playerThread.Start();
        }
        /// <summary>
        /// Aborts the worker and waits for it to end. If StartThread was never called, playerThread
        /// is null and the resulting exception is only logged.
        /// </summary>
        public static void StopThread()
        {
            try
            {
                NTrace.LogMessage("SoundService is stopping...");

                playerThread.Abort();
                playerThread.Join();

            }
            catch (Exception ex)
            {
                Queue.Helper.NTrace.LogAppError(App.AppName, ex);
            }
        }
        /// <summary>
        /// Worker loop: after each one-second pause it takes at most one announcement and plays
        /// every file in order, sleeping the item's Interval in milliseconds after each. The lock
        /// is held for the whole batch, so Play callers wait until it finishes. Example: a batch of
        /// four items with Interval 100 adds 400 ms of pauses on top of the sound lengths.
        /// </summary>
        public static void CB_Thread(object args)
        {
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);
                    try
                    {
                        lock (_obj)
                        {
                            if (playerList.Count >= 1)
                            {
                                List<VoiceModel> vss = playerList.Dequeue() as List<VoiceModel>;
                                for (int i = 0; i < vss.Count; i++)
                                {
                                    Play_MusicFile(vss[i].Path);

                                    System.Threading.Thread.Sleep(vss[i].Interval);//间隔时间
                                }
                            }
                        }
                        continue;
                    }
                    catch (ThreadAbortException ex)
                    {
                        // An abort from StopThread or StartThread lands here; the worker logs it
                        // and leaves the loop.
                        Queue.Helper.NTrace.LogAppError(App.AppName, ex);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other error in a batch is logged and the loop goes on with the next
                        // tick, so one bad batch does not stop the worker.
                        Queue.Helper.NTrace.LogAppError(App.AppName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Queue.Helper.NTrace.LogAppError(App.AppName, ex);
            }
        }
        /// <summary>
        /// Builds an announcement from a template. The template is trimmed and lowercased before
        /// the placeholders are replaced, so placeholders match in any case while the substituted
        /// values keep theirs: "CALL {TICKET}" with ticket "A12" becomes "call A12". The whole text
        /// is then split into file names by GetMusicFile_ByName. A null voiceFormat throws before
        /// the try block; errors inside the try are swallowed.
        /// </summary>
        public static void Play(string voiceFormat, string ticket, string window, string winName, string name, int interval = 100, EDingType dingtype = EDingType.None, int voiceType = 1)
        {
            string voiceString = voiceFormat.Trim().ToLower().Replace("{ticket}", ticket).Replace("{window}", window).Replace("{winname}", winName).Replace("{name}", name);
            try
            {
                lock (_obj)
                {
                    EMusicType emt;
                    // voiceType 2 selects Yue, 3 selects English, and every other value, including
                    // the default 1, selects Chinese.
                    if (voiceType == 2)
                        emt = EMusicType.Yue ;
                    else if(voiceType ==3)
                        emt = EMusicType.English ;
                    else
                    emt = EMusicType.Chinese ;

                    List<VoiceModel> vss = GetPlayItems(emt, voiceString, dingtype, interval);
                    playerList.Enqueue(vss);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Produces the chime item followed by one item per name segment, all with the same
        /// interval. Each path is copied into a new VoiceModel, so later lookups that clear
        /// listNameFile do not change this batch.
        /// </summary>
        private static List<VoiceModel> GetPlayItems(EMusicType mt, string voiceString, EDingType dingtype, int interval)
        {
            List<VoiceModel> vss = new List<VoiceModel>();
            vss.Add(new VoiceModel() { Path = GetMusicFile_Ding(dingtype), Interval = interval });

            List<string> vs = GetMusicFile_ByName(voiceString, mt);
            foreach (string s in vs)
            {
                vss.Add(new VoiceModel() { Path = s, Interval = interval });
            }
            return vss;
        }
        /// <summary>
        /// Builds an announcement from parts in a fixed order: chime, the optional
        /// GetMusicFile_Please file, one file per character of the queue number, the
        /// GetMusicFile_To file, then the segments found for winNameOrWinNum. Example: queue "A12"
        /// in Chinese yields A.wav from the English folder, then 1.wav and 2.wav from the Chinese
        /// folder. Exceptions are swallowed, so a failure enqueues nothing.
        /// </summary>
        public static void Play(bool isAddPlease, string queue, string winNameOrWinNum, string win, int interval = 100, EDingType dingtype = EDingType.None, int voiceType = 1)
        {
            try
            {
                lock (_obj)
                {
                    EMusicType emt ;
                    if (voiceType == 2)
                        emt = EMusicType.Yue;
                    else if (voiceType == 3)
                        emt = EMusicType.English;
                    else
                        emt = EMusicType.Chinese;

                    List<VoiceModel> vss = new List<VoiceModel>();
                
                    vss.Add(new VoiceModel() { Path = GetMusicFile_Ding(dingtype), Interval = interval });

                    if (isAddPlease)
                        vss.Add(new VoiceModel() { Path = GetMusicFile_Please(emt), Interval = interval });
                    
                    List<string> vs = GetMusicFile_Queue(queue, emt);
                    foreach (string s in vs)
                    {
                        vss.Add(new VoiceModel(){ Path = s, Interval = interval });
                    }

                    vss.Add(new VoiceModel() { Path = GetMusicFile_To(emt), Interval = interval });

                    List<string> vs_winNameOrWinNum = GetMusicFile_ByName(winNameOrWinNum, emt);
                    foreach (string s in vs_winNameOrWinNum)
                    {
                        vss.Add( new VoiceModel(){ Path = s, Interval = interval });
                    }

                    playerList.Enqueue(vss);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Plays one file synchronously. Empty paths and paths that are not existing files are
        /// skipped without notice; this is how chime items for EDingType.None and characters that
        /// map to "" drop out of a batch.
        /// </summary>
        private static void Play_MusicFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            if (!File.Exists(file))
            {
                return;
            }
            PlayMusic.PlaySound(file, 0, PlayMusic.SND_FILENAME | PlayMusic.SND_SYSTEM);
        }
        #endregion

        #region "路径部分"
		
		/// <summary>
		/// CanUseMusic starts true and is set to false on any folder lookup that finds the folder
		/// missing. Nothing shown sets it back to true.
		/// </summary>
		private static string MusicFolder
        { 
             get{
            string musicFolder  =System.IO.Path.Combine( FileHelper.AssemblyFolder ,"Music");

            if (!Directory.Exists(musicFolder))
            {
                PlayMusic.CanUseMusic = false;
            }
                return musicFolder   ;
                }
        }

        /// <summary>
        /// Each language folder getter also evaluates MusicFolder, so a missing root clears
        /// CanUseMusic even when only a subfolder is asked for; the path is returned whether or not
        /// it exists.
        /// </summary>
        private static string MusicFolder_English
        {
          get{
           string musicFolder =  System.IO.Path.Combine(MusicFolder  ,"English");
            if (!Directory.Exists(musicFolder))
            {
                PlayMusic.CanUseMusic = false;
            }
            return musicFolder  ;
            }
        }
        private static string MusicFolder_Chinese
        {
          get{
            string musicFolder  = System.IO.Path.Combine(MusicFolder  ,"Chinese");
            if (!Directory.Exists(musicFolder))
            {
                PlayMusic.CanUseMusic = false;
            }
            return musicFolder  ;
            }
        }
        private static string MusicFolder_Yue
        {
           get{
            string musicFolder   =System.IO.Path.Combine(MusicFolder  ,"Yue");
            if (!Directory.Exists(musicFolder))
            {
                PlayMusic.CanUseMusic = false;
            }
            return musicFolder  ;
            }
        }

        private static string MusicFolder_Ding
        {
          get{
            string musicFolder   =System.IO.Path.Combine(MusicFolder , "ding");
            if (!Directory.Exists(musicFolder))
            {
                PlayMusic.CanUseMusic = false;
            }
            return musicFolder  ;
            }
        }
        //请
        private static string GetMusicFile_Please(EMusicType mt = EMusicType.Chinese)
        {
            // EMusicType.None yields an empty path, which playback skips; any value outside the
            // listed cases throws ExSys.
            switch (mt)
            {
                case EMusicType.Chinese:
                    return System.IO.Path.Combine(MusicFolder_Chinese, "请.wav");
                case EMusicType.Yue:
                    return System.IO.Path.Combine(MusicFolder_Yue, "请.wav");
                case EMusicType.English:
                    return System.IO.Path.Combine(MusicFolder_English, "ePlease.wav");
                case EMusicType.None:
                    return "";
                default:
                    throw new ExSys("未知类型。{0}", mt.ToString());
            }
        }
        /// <summary>
        /// Voices the queue number one character at a time through GetMusicFile_FromC. A null or
        /// empty queue adds nothing, and characters that are neither digits nor letters yield ""
        /// entries that playback skips.
        /// </summary>
        private static List<string> GetMusicFile_Queue(string queue, EMusicType mt = EMusicType.Chinese)
        {
            List<string> musicFile = new List<string>();

            if (string.IsNullOrEmpty(queue))
            {
                return musicFile;
            }
            char[] charArr = queue.ToCharArray();
            foreach (char c in charArr)
            {
                musicFile.Add(GetMusicFile_FromC(c, mt));
            }
            return musicFile;
        }

        private static string GetMusicFile_To(EMusicType mt = EMusicType.Chinese)
        {
            switch (mt)
            {
                case EMusicType.Chinese:
                    return System.IO.Path.Combine(MusicFolder_Chinese, "号到.wav");
                case EMusicType.Yue:
                    return System.IO.Path.Combine(MusicFolder_Yue, "号到.wav");
                case EMusicType.English:
                    return System.IO.Path.Combine(MusicFolder_English, "eNoUserTo.wav");
                case EMusicType.None:
                    return "";
                default:
                    throw new ExSys("未知类型。{0}", mt.ToString());
            }
        }
        #region "name"
        /// <summary>
        /// Returns the shared listNameFile itself, not a copy, so its content holds only until the
        /// next call; a null or empty name returns the cleared, empty list.
        /// </summary>
        public static List<string> GetMusicFile_ByName(string name, EMusicType mt = EMusicType.Chinese)
        {
            listNameFile.Clear();
            if (!string.IsNullOrEmpty(name))
            {
                //循环名字在wav中查下哪个音频文件刚好符合
                GetFileEndPosition(name, 0, mt);
            }
            return listNameFile;
        }
        /// <summary>
        /// Splits the text greedily from left to right using the shortest match. From each start it
        /// tries lengths 1, 2 and so on, records the first substring with an existing file, and
        /// resumes after it. Example: "1234" with 1.wav and 12.wav present picks 1.wav, never
        /// 12.wav. A character that starts no match is skipped. The return value is always the
        /// input length; the results go to listNameFile through IsFileExist.
        /// </summary>
        private static int GetFileEndPosition(string findFileStr, int startPosition, EMusicType mt = EMusicType.Chinese)
        {
            int endPosition = findFileStr.Length;
            //开始位置
            for (int i = 1; i <= endPosition; i++)
            {
                //结束位置,必须结束前面已经查过的位置
                for (int j = 1; j <= endPosition - i + 1; j++)
                {
                    //每次取一个字符串
                    string fileName = findFileStr.Substring(i - 1, j);
                    if (IsFileExist(fileName, mt))
                    {
                        //下个坐标从刚找到的文件结束的地方开始,减1是因为本身就有一个+1
                        i = i + fileName.Length - 1;
                        //开始寻找下个文件
                        break;
                    }
                }
            }
            return endPosition;
        }
        /// <summary>
        /// Besides testing existence, each successful check appends the path to listNameFile.
        /// Chinese files use the plain segment name, Yue adds a "yue" prefix and English an "e"
        /// prefix. For None the path stays empty and File.Exists returns false.
        /// </summary>
        private static bool IsFileExist(string fileName, EMusicType mt = EMusicType.Chinese)
        {
            string path = "";
            switch (mt)
            {
                case EMusicType.Chinese://默认为中文
                    path = System.IO.Path.Combine(MusicFolder_Chinese, String.Format("{0}.wav", fileName));
                    break;
                case EMusicType.Yue:
                    path = System.IO.Path.Combine(MusicFolder_Yue, String.Format("yue{0}.wav", fileName));
                    break;
                case EMusicType.English:
                    path = System.IO.Path.Combine(MusicFolder_English, String.Format("e{0}.wav", fileName));
                    break;
                case EMusicType.None:
                    break;
                default:
                    throw new ExSys("未知类型。{0}", mt.ToString());
            }

            if (File.Exists(path))
            {
                listNameFile.Add(path);//登记这次查出来的文件
                return true;
            }
            return false;
        }
        #endregion

        #region "windows"
        private static string GetMusicFile_Windows(EMusicType mt = EMusicType.Chinese)
        {
            switch (mt)
            {
                case EMusicType.Chinese:
                    return System.IO.Path.Combine(MusicFolder_Chinese, "号窗口.wav");
                case EMusicType.Yue:
                    return System.IO.Path.Combine(MusicFolder_Yue, "号窗口.wav");
                case EMusicType.English:
                    return System.IO.Path.Combine(MusicFolder_English, "eNoWind.wav");
                case EMusicType.None:
                    return "";
                default:
                    throw new ExSys("未知类型。{0}", mt.ToString());
            }
        }
        #endregion

        #region "c"
        /// <summary>
        /// Digits use the selected language folder and prefix, as in IsFileExist. Letters always
        /// come from the English folder without a prefix, whatever the language, so "A" maps to
        /// English/A.wav. Digits under EMusicType.None return "".
        /// </summary>
        private static string GetMusicFile_FromC(char c, EMusicType mt = EMusicType.Chinese)
        {
            String path = "";

            if (char.IsNumber(c))
            {
                switch (mt)
                {
                    case EMusicType.Chinese:
                        path = System.IO.Path.Combine(MusicFolder_Chinese, String.Format("{0}.wav", c));
                        break;
                    case EMusicType.Yue:
                        path = System.IO.Path.Combine(MusicFolder_Yue, String.Format("yue{0}.wav", c));
                        break;
                    case EMusicType.English:
                        path = System.IO.Path.Combine(MusicFolder_English, String.Format("e{0}.wav", c));
                        break;
                    case EMusicType.None:
                        break;
                    default:
                        throw new ExSys("未知类型。{0}", mt.ToString());
                }
            }
            else if (char.IsLetter(c))
            {
                path = System.IO.Path.Combine(MusicFolder_English, String.Format("{0}.wav", c));
            }
            else
            {
                return "";
            }
            return path;
        }
        #endregion

        #region "dingtype"
        /// <summary>
        /// None and any unlisted value give an empty file name, and Path.Combine with "" returns
        /// the ding folder itself. File.Exists is false for a folder, so no chime plays.
        /// </summary>
        private static string GetMusicFile_Ding(EDingType dingtype = EDingType.None)
        {
            string fileName = "";
            switch (dingtype)
            {
                case EDingType.Ding1:
                    fileName = "ding1.wav";
                    break;
                case EDingType.Ding2:
                    fileName = "ding2.wav";
                    break;
                case EDingType.Ding3:
                    fileName = "ding3.wav";
                    break;
                case EDingType.Ding4:
                    fileName = "ding4.wav";
                    break;
                case EDingType.Ding5:
                    fileName = "ding5.wav";
                    break;
                case EDingType.Ding6:
                    fileName = "ding6.wav";
                    break;
                case EDingType.None:
                default:
                    fileName = "";
                    break;

            }
            return System.IO.Path.Combine(MusicFolder_Ding, fileName);
        }
        #endregion

        #endregion
    }
}
