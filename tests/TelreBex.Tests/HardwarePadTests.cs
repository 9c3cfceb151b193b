namespace TelreBex.Tests
{
    using System.IO;
    using Queue.Helper;
    using RendaDex.Media.Localization;
    using Xunit;

    /// <summary>
    /// Wireless keypads, through SvcManager's scan and the station stand-in.
    /// </summary>
    public class HardwarePadTests
    {
        private static readonly string input = Path.Combine(FileHelper.AssemblyFolder, "callpad.in");

        public HardwarePadTests()
        {
            Fixture.StartPlatform();
            Fixture.Reset();
            // The station rereads from the start only when the file is gone or shorter than what
            // it has already read, so deleting the file drops the previous test's presses.
            File.Delete(input);
            // One scan before any press; its output goes to the real console, not to a test.
            SvcManager.Dowork_PhysicalCall();
        }

        /// <summary>
        /// Presses a key (one line of callpad.in) and runs one scan; answers what the station sent.
        /// </summary>
        private static string Press(string line, string awaited = null)
        {
            // The line end matters, because the station leaves a line that has no line end unread
            // until a later read.
            File.AppendAllText(input, line + "\n");
            return Fixture.Capture(SvcManager.Dowork_PhysicalCall, awaited);
        }

        [Fact]
        public void Scan_ClearsHistoryOnceAndSendsTheWaitingCount()
        {
            CallerHelper.ClearCall_IfExistsAdd(1, false);
            Assert.Contains("[callpad] clearHistory 1", Fixture.Capture(SvcManager.Dowork_PhysicalCall));
            Press("1|T");
            string next = Fixture.Capture(SvcManager.Dowork_PhysicalCall);
            Assert.DoesNotContain("clearHistory 1", next);
            Assert.Contains("[callpad] scan 1 wait=2", next);
        }

        [Fact]
        public void Call_SetsTheNumberAndTheLedLines()
        {
            Fixture.Reset("screenType=2");
            // Waits for the second LED line, since output may still arrive after the scan returns.
            string output = Press("1|T", "line=2");
            Assert.Contains("[callpad] setNumber 1 V001", output);
            Assert.Contains("[callpad] led 1 line=1 请V001号", output);
            Assert.Contains("[callpad] led 1 line=2 到1号窗口", output);
        }

        [Fact]
        public void Login_ShowsTheJobNumberOrTheFailure()
        {
            Fixture.Reset("needLogin=true");
            // A wrong password gives the failure text; the T press that follows, made before any
            // login, is answered with the sign-in prompt.
            Assert.Contains("[callpad] lcd 1 " + LocalizationManager.Get("Loginfailed"), Press("1|Q,x,1001,bad"));
            Assert.Contains("[callpad] lcd 1 " + LocalizationManager.Get("pleasesignin"), Press("1|T"));
            Assert.Contains("[callpad] lcd 1 " + LocalizationManager.Get("Jobnumber") + ":1001", Press("1|Q,x,1001,123"));
            Assert.Contains("[callpad] setNumber 1 V001", Press("1|T"));
        }

        [Fact]
        public void WaitServeFinishApprise_UpdateTheTicket()
        {
            Press("1|T");
            Press("1|F,V001");
            Assert.Equal(NYCommon.CallState.Wait, PhysicalProcHelper.Find(1).State);
            Press("1|S,V001");
            Assert.Equal(1, Fixture.His("V001").IsProcessed);
            Assert.Contains("[callpad] apprise start 1", Press("1|L"));
            // Polled for up to 5 s instead of read once, as the finish may be recorded after the
            // scan returns.
            Assert.True(Fixture.Until(() => Fixture.His("V001").IsFinish == 1));
            // The fifth field is pjResult, and its value 5 is what the test expects to find in
            // Sorce.
            Press("1|Y|0|0|5");
            Assert.Equal(5, Fixture.His("V001").Sorce);
        }

        [Fact]
        public void RecallPauseFinishAndLogout()
        {
            Assert.Contains("[callpad] setNumber 2 B002", Press("2|T"));
            Assert.Contains("[callpad] reponse 2 P", Press("2|P,B002"));
            Assert.Equal(2, Fixture.His("B002").N1);
            // Both ports are bound before the press so its datagrams are not missed; Expect skips
            // any other datagrams until the text comes or a read waits 5 s.
            using (UdpInbox lcd = new UdpInbox(App.UdpPort))
            using (UdpInbox evaluator = new UdpInbox(6106))
            {
                Press("2|E");
                Assert.True(lcd.Expect("E,,2,二号窗口"));
                Assert.True(evaluator.Expect("pause"));
            }
            string output = Press("2|N");
            Assert.Contains("[callpad] lcd 2 " + LocalizationManager.Get("Unlogged"), output);
            Assert.Contains("[callpad] apprise sendStar 2 0", output);
        }

        [Fact]
        public void Transfer_ByWindowNumber()
        {
            Press("2|T");
            // toV is 1 and toType is the letter N, which the station hands over as its char code
            // 78.
            Assert.Contains("[callpad] reponse 2 B", Press("2|B|1|N"));
            Assert.Contains("[callpad] setNumber 1 B002", Press("1|T"));
        }
    }
}
