/*
 * Tests of software keypad commands sent through Fixture.Send as a window number, a letter code
 * with optional comma-separated arguments, and an optional session. Each reply is a ResponseModel,
 * and its effects are checked on the ticket's history record from Fixture.His. The constructor
 * resets the data before each test, so window 3's top ticket is B002 and window 1 has three
 * waiting. One test goes over real UDP to App.SoldeVik and closes the acceptor in a finally block
 * so the port is freed even when it fails.
 */
namespace TelreBex.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Newtonsoft.Json;
    using Queue.Engine.API;
    using RendaDex.Media.Localization;
    using TelreBex.Services;
    using Xunit;

    /// <summary>
    /// Software keypads, through SvcManager.VirtualCall and over UDP.
    /// </summary>
    public class SoftwareKeypadTests
    {
        public SoftwareKeypadTests()
        {
            Fixture.Reset();
        }

        [Fact]
        public void Call_AnswersTopTicketAndMovesItToHistory()
        {
            ResponseModel r = Fixture.Send("3", "T");
            Assert.True(r.Success, r.Msg);
            Assert.Equal("B002", r.Data);
            queuerecordhis h = Fixture.His("B002");
            // N1 counts the calls of the ticket, and it is 1 after the first call.
            Assert.Equal(1, h.IsCall);
            Assert.Equal(1, h.N1);
            Assert.Equal("三号窗口", h.WinName);
            // W answers the number of tickets still waiting for the window.
            Assert.Equal(4, Fixture.Send("3", "W").Data);
        }

        [Fact]
        public void Recall_RefusedPastAllowCallCount()
        {
            Fixture.Send("3", "T");
            Assert.True(Fixture.Send("3", "P,B002").Success);
            // The second recall is refused and N1 stays at 2, so the refused attempt is not
            // counted.
            ResponseModel r = Fixture.Send("3", "P,B002");
            Assert.False(r.Success);
            Assert.StartsWith(LocalizationManager.Get("exceedsthelimit") + "[3]", r.Msg);
            Assert.Equal(2, Fixture.His("B002").N1);
        }

        [Fact]
        public void ServePauseFinish_UpdateTheTicket()
        {
            Fixture.Send("3", "T");
            // S marks the called ticket as being processed.
            Assert.True(Fixture.Send("3", "S,B002").Success);
            Assert.Equal(1, Fixture.His("B002").IsProcessed);
            Assert.True(Fixture.Send("3", "E").Success);
            Assert.True(Fixture.Send("3", "L").Success);
            // IsFinish changes some time after the reply, so it is polled.
            Assert.True(Fixture.Until(() => Fixture.His("B002").IsFinish == 1));
        }

        [Fact]
        public void FinishAndLogout_FinishesTheCalledTicket()
        {
            Fixture.Send("3", "T");
            // N finishes the ticket before it answers.
            Assert.True(Fixture.Send("3", "N").Success);
            Assert.Equal(1, Fixture.His("B002").IsFinish);
        }

        [Fact]
        public void Transfer_NextCallOfTargetWindowGetsTheTicket()
        {
            Fixture.Send("3", "T");
            // Window 9 does not exist, so the transfer to it fails.
            Assert.False(Fixture.Send("3", "B,B002,9,").Success);
            Assert.True(Fixture.Send("3", "B,B002,1,").Success);
            // The transferred ticket comes before window 1's own queue.
            Assert.Equal("B002", Fixture.Send("1", "T").Data);
        }

        [Fact]
        public void TryGetTop_SkipsTheTopTicketOfAnotherWindow()
        {
            using (AppEngineWCF ae = new AppEngineWCF())
            {
                // V001 is moved to window 2 directly in the database, outside the keypad commands.
                queuerecord v001 = ae.Searchqueuerecord(new Search_queuerecord { Queue = "V001" }).Objs[0];
                v001.WinNumber = "2";
                ae.UpdatequeuerecordByID(v001);
            }
            // Window 1 then skips V001 and gets A001.
            Assert.Equal("A001", DBManager.DB_TryGetTop("1", DBManager.GetServerTypeByWin("w1")).Queue);
        }

        [Fact]
        public void Wait_CountsTheTicketsOfTheWindow()
        {
            Assert.Equal(3, Fixture.Send("1", "W").Data);
        }

        [Fact]
        public void NeedLogin_RefusesCommandsWithoutTheSession()
        {
            Fixture.Reset("needLogin=true");
            // A wrong session is refused with AgainLogin and gets no new session.
            ResponseModel refused = Fixture.Send("3", "T", "wrong");
            Assert.False(refused.Success);
            Assert.Equal(LocalizationManager.Get("AgainLogin"), refused.Msg);
            Assert.Null(refused.Session);
            // Q logs in with account 1003; a bad password gets no session.
            ResponseModel badPassword = Fixture.Send("3", "Q,x,1003,bad");
            Assert.False(badPassword.Success);
            Assert.Null(badPassword.Session);
            string session = Fixture.Send("3", "Q,x,1003,123").Session;
            // The session returned by a good login is what lets the call through.
            Assert.Equal("B002", Fixture.Send("3", "T", session).Data);
        }

        [Fact]
        public void UnknownWindow_AnswersWindowCheck()
        {
            ResponseModel r = Fixture.Send("9", "T");
            Assert.False(r.Success);
            Assert.Equal(LocalizationManager.Get("WindowCheck"), r.Msg);
        }

        [Fact]
        public void Datagrams_AreAnsweredAndBadLinesGetTheError()
        {
            // Starts the UDP listener that the datagrams below are sent to.
            SvcManager.Dowork_VirtualCall();
            try
            {
                using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Client.ReceiveTimeout = 5000;
                    IPEndPoint server = new IPEndPoint(IPAddress.Loopback, App.SoldeVik);
                    IPEndPoint from = null;
                    byte[] call = Encoding.UTF8.GetBytes("{\"WinNumber\":\"3\",\"Cmd\":\"T\"}\n");
                    client.Send(call, call.Length, server);
                    // The reply is sent back to the sender's endpoint as JSON.
                    ResponseModel r = JsonConvert.DeserializeObject<ResponseModel>(Encoding.UTF8.GetString(client.Receive(ref from)));
                    Assert.Equal("B002", r.Data);

                    byte[] bad = Encoding.UTF8.GetBytes("not json\n");
                    client.Send(bad, bad.Length, server);
                    // A line that is not JSON still gets a reply, which carries Json.NET's parse
                    // error text.
                    r = JsonConvert.DeserializeObject<ResponseModel>(Encoding.UTF8.GetString(client.Receive(ref from)));
                    Assert.False(r.Success);
                    Assert.Contains("Unexpected character", r.Msg);
                }
            }
            finally
            {
                // Closing the acceptor in finally frees the port for later tests.
                MinaManager.AcceptorClose();
            }
        }

        [Fact]
        public void GetUserByWin_NeedsTheAccountAndPasswordOfThatWindow()
        {
            queuewin win = DBManager.DB_GetWinByWinNumber("1");
            Assert.Equal("u1", DBManager.GetUserByWin(win, "1001", "123", true).UserID);
            Assert.Null(DBManager.GetUserByWin(win, "1001", "bad", true));
            // The right password still fails for account 1002 on window 1.
            Assert.Null(DBManager.GetUserByWin(win, "1002", "123", true));
            Assert.Null(DBManager.GetUserByAccount("9999"));
        }
    }
}
