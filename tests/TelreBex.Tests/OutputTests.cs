/*
 * Tests of what a window call sends out, checked at each destination. The destinations are UDP
 * datagrams to the LCD, pass-through and evaluator ports, the voice clips queued in PlayMusic, LED
 * and TTS text caught by Fixture.Capture, and replies from the local HTTP API. The constructor
 * starts the platform and resets its data, and xUnit runs it again before every test. Each
 * UdpInbox is opened before the action that sends, so its datagrams are not missed. Announcements
 * are read out of PlayMusic's private static queue by reflection, and reading them empties the
 * queue, so clips left by earlier tests must be drained before counting.
 */
namespace TelreBex.Tests
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using Newtonsoft.Json;
    using Queue.Helper;
    using TelreBex.Services;
    using Xunit;

    /// <summary>
    /// What a call sends to screens, evaluators and the voice, the HTTP API, and the
    /// helpers behind them.
    /// </summary>
    public class OutputTests
    {
        /// <summary>
        /// The address every test device is expected to resolve to, as GarteTix.TryGetIP("LCD-2")
        /// confirms.
        /// </summary>
        private static readonly string ip = "127.0.0.1";
        /// <summary>
        /// Clip paths are made relative by cutting off this folder and the separator after it.
        /// </summary>
        private static readonly string music = Path.Combine(FileHelper.AssemblyFolder, "Music");

        public OutputTests()
        {
            Fixture.StartPlatform();
            Fixture.Reset();
        }

        /// <summary>
        /// The clip paths of the announcements waiting in PlayMusic's queue (relative to the Music
        /// folder), emptying it.
        /// </summary>
        private static List<string> TakeAnnouncements()
        {
            // The field is static, so GetValue gets null as its instance; renaming "playerList"
            // breaks this reflection at run time.
            Queue queue = (Queue)typeof(PlayMusic).GetField("playerList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Reading and clearing under SyncRoot makes the snapshot and the Clear one step for
            // any code that locks the same root.
            lock (queue.SyncRoot)
            {
                // Each queue entry is one announcement as a List<VoiceModel>, and the entries are
                // flattened in queue order. For example, "<music>/Chinese/请.wav" becomes
                // "Chinese/请.wav", which assumes every clip lies under the Music folder.
                List<string> clips = queue.ToArray().Cast<List<VoiceModel>>().SelectMany(v => v).Select(v => v.Path.Substring(music.Length + 1)).ToList();
                queue.Clear();
                return clips;
            }
        }

        /// <summary>
        /// WebClient.UploadString sends a POST. call holds both the API path and its query string,
        /// and the JSON reply is read as a ResponseModel.
        /// </summary>
        private static ResponseModel Post(string call, string body)
        {
            using (WebClient client = new WebClient())
            {
                // UTF-8 lets the Chinese text in bodies and replies round-trip.
                client.Encoding = Encoding.UTF8;
                string url = string.Format("http://127.0.0.1:{0}/{1}", App.ApiPort, call);
                return JsonConvert.DeserializeObject<ResponseModel>(client.UploadString(url, body));
            }
        }

        [Fact]
        public void Call_ReachesLcdPassThroughScreenEvaluatorsAndVoice()
        {
            // With voiceTimes=2 the announcement is queued twice, and the drain just after clears
            // clips left by earlier tests.
            Fixture.Reset("voiceTimes=2");
            TakeAnnouncements();
            using (UdpInbox lcd = new UdpInbox(App.UdpPort))
            using (UdpInbox through = new UdpInbox(App.ThroughScreenPort))
            using (UdpInbox evaluator = new UdpInbox(6106))
            using (UdpInbox lcdEvaluator = new UdpInbox(6107))
            {
                Assert.Equal("B002", Fixture.Send("3", "T").Data);
                // The comma-separated screen message that LCD and pass-through both get, carrying
                // ticket B002, window 3 and the window name.
                string msg = "T,周先生,3,B002,0,三号窗口";
                Assert.True(lcd.Expect(msg));
                Assert.True(through.Expect(msg));
                Assert.True(evaluator.Expect("work"));
                Assert.True(lcdEvaluator.Expect("work"));
            }
            // Chime, "please", the ticket letter, each ticket digit as its own clip, "to", the
            // window digit, then "window".
            string[] clips = { "ding/ding1.wav", "Chinese/请.wav", "Chinese/B.wav", "Chinese/0.wav", "Chinese/0.wav", "Chinese/2.wav", "Chinese/号到.wav", "Chinese/3.wav", "Chinese/号窗口.wav" };
            List<string> heard = new List<string>();
            Assert.True(Fixture.Until(() =>
            {
                // a late announcement of an earlier test may come first
                heard.AddRange(TakeAnnouncements());
                // Only the tail is compared, so leftovers that arrive first do no harm; the
                // sequence is doubled because of voiceTimes=2.
                return string.Join("|", heard).EndsWith(string.Join("|", clips.Concat(clips)));
            }));
        }

        [Fact]
        public void ScreenType3_SendsBothLinesToTheYangBangScreen()
        {
            Fixture.Reset("screenType=3");
            string output = Fixture.Capture(() => Fixture.Send("3", "T"), "area 1");
            // With screenType=3 the call text is split over two LED areas, "请B002号" in area 0 and
            // "到3号窗口" in area 1.
            Assert.Contains("[led 127.0.0.1] area 0: 请B002号", output);
            Assert.Contains("[led 127.0.0.1] area 1: 到3号窗口", output);
        }

        [Fact]
        public void Api_ShowWindowSendsTheMessageAndAnnouncesWithTts()
        {
            Fixture.Reset("isTTS=true");
            SvcManager.Dowork_VirtualCall();
            MinaManager.AcceptorClose();
            using (UdpInbox lcd = new UdpInbox(App.UdpPort))
            {
                string output = Fixture.Capture(() =>
                {
                    // The cmd query carries the raw message forwarded to LCD-3. Because Call is
                    // true, the ticket and window in the body are also spoken through TTS.
                    ResponseModel r = Post("ShowWindow?cmd=T,,3,A009,0,W3", "{\"DeviceId\":\"LCD-3\",\"Call\":true,\"Ticket\":\"A009\",\"Window\":\"3\"}");
                    Assert.True(r.Success);
                }, "[tts]");
                Assert.True(lcd.Expect("T,,3,A009,0,W3"));
                Assert.Contains("[tts] 请A009号到3号窗口", output);
            }
            // An empty DeviceId fails with the localized DeviceCheck text.
            ResponseModel empty = Post("ShowWindow?cmd=x", "{\"DeviceId\":\"\"}");
            Assert.False(empty.Success);
            Assert.Equal(RendaDex.Media.Localization.LocalizationManager.Get("DeviceCheck"), empty.Msg);
        }

        [Fact]
        public void Api_ShowSynthesizeAndShowEvaluation()
        {
            SvcManager.Dowork_VirtualCall();
            MinaManager.AcceptorClose();
            using (UdpInbox lcd = new UdpInbox(App.UdpPort))
            using (UdpInbox evaluator = new UdpInbox(6107))
            {
                // Two comma-separated device ids give one datagram each, and both arrive on the
                // same local port.
                Assert.True(Post("ShowSynthesize?cmd=hello", "{\"DeviceId\":\"LCD-1,LCD-2\"}").Success);
                Assert.Equal("hello", lcd.Next());
                Assert.Equal("hello", lcd.Next());
                // Type "T" makes the evaluator get "work", and type "E" makes it get "pause".
                Assert.True(Post("ShowEvaluation", "{\"DeviceId\":\"LCD-2\",\"Type\":\"T\"}").Success);
                Assert.True(evaluator.Expect("work"));
                Assert.True(Post("ShowEvaluation", "{\"DeviceId\":\"LCD-2\",\"Type\":\"E\"}").Success);
                Assert.True(evaluator.Expect("pause"));
            }
        }

        [Fact]
        public void GarteTix_AsksThePlatform()
        {
            Assert.Equal(6, GarteTix.GetAllPlayers().Count);
            Assert.Equal("LCD-1", GarteTix.FindByDeviceId("LCD-1").DeviceId);
            Assert.Null(GarteTix.FindByDeviceId("UNKNOWN"));
            // Unknown ids are dropped, so three ids give two players.
            Assert.Equal(2, GarteTix.FindByDeviceIds(new List<string> { "LCD-1", "THROUGH-1", "UNKNOWN" }).Count);
            Assert.Equal(ip, GarteTix.TryGetIP("LCD-2"));
            Assert.Null(GarteTix.TryGetIP("UNKNOWN"));
            // An unknown device gives null, while a known device with no address gives an empty
            // string.
            Assert.Equal("", GarteTix.TryGetIP("NOIP"));
        }

        [Fact]
        public void UdpManager_DirectedSends_NothingForAnEmptyAddressOrMessage()
        {
            using (UdpInbox lcd = new UdpInbox(App.UdpPort))
            using (UdpInbox other = new UdpInbox(6106))
            {
                // Neither of these sends anything, which the next assertion shows: the first
                // datagram that arrives is "to lcd".
                UDPManager.SendMsg("", "lost");
                UDPManager.SendMsg(ip, "");
                UDPManager.SendMsg(ip, "to lcd");
                Assert.Equal("to lcd", lcd.Next());
                // SendMsg_thread takes its port as a string, while SendMsgToEvaluating takes an
                // int.
                UDPManager.SendMsg_thread(ip, "6106", "by thread");
                Assert.Equal("by thread", other.Next());
                UDPManager.SendMsgToEvaluating(ip, 6106, "评价");
                Assert.Equal("评价", other.Next());
            }
        }

        [Fact]
        public void PlayMusic_PlaysChimePleaseTicketToAndWindow()
        {
            TakeAnnouncements();
            PlayMusic.Play(true, "A12", "3", "3", 100, EDingType.Ding2);
            List<string> chinese = TakeAnnouncements();
            // For ticket "A12" the letter comes from the English folder and each digit is its own
            // clip.
            Assert.Equal(new[] { "ding/ding2.wav", "Chinese/请.wav", "English/A.wav", "Chinese/1.wav", "Chinese/2.wav", "Chinese/号到.wav", "Chinese/3.wav" }, chinese);
            // The extra argument 2 switches to the Yue clips, with digits as yue1, yue2 and yue3;
            // the letter still comes from English.
            PlayMusic.Play(true, "A12", "3", "3", 100, EDingType.Ding2, 2);
            List<string> cantonese = TakeAnnouncements();
            Assert.Equal(new[] { "ding/ding2.wav", "Yue/请.wav", "English/A.wav", "Yue/yue1.wav", "Yue/yue2.wav", "Yue/号到.wav", "Yue/yue3.wav" }, cantonese);
            Assert.All(chinese.Concat(cantonese), clip => Assert.True(File.Exists(Path.Combine(music, clip)), clip));
            Assert.True(PlayMusic.CanUseMusic);
        }

        [Fact]
        public void PlayMusic_ShortestClipFirst_UnknownSkipped()
        {
            // The result shows "?" skipped, "号到" and "号窗口" each matched as one clip, and "12"
            // split into two digit clips.
            List<string> clips = PlayMusic.GetMusicFile_ByName("?号到12号窗口").Select(Path.GetFileName).ToList();
            Assert.Equal(new[] { "号到.wav", "1.wav", "2.wav", "号窗口.wav" }, clips);
        }
    }
}
