/*
 * Tests of service start and stop, config parsing, the language dialog, the monitoring grid and
 * call-address parsing. KeypadAnswers sends a W command to the software-keypad UDP port and waits
 * for a reply, which proves a listener is up. The listener and the grid update asynchronously, so
 * tests poll with Fixture.Until. Grid polling also pumps Windows messages with
 * Application.DoEvents. The language test switches the global language and puts it back to zh-CN
 * in a finally block.
 */
namespace TelreBex.Tests
{
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows.Forms;
    using Queue.Engine.API;
    using Queue.Helper;
    using RendaDex.Media.Localization;
    using Xunit;

    /// <summary>
    /// Start and stop, the config, the language and the monitoring grid.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The form is kept in a static field and is not closed anywhere in this class.
        /// </summary>
        private static Form monitor;

        /// <summary>
        /// Whether the software-keypad port answers a W command.
        /// </summary>
        private static bool KeypadAnswers()
        {
            // Binding to loopback port 0 takes a free local port that the reply can return to.
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // If nothing answers within one second, Receive throws a SocketException, which is
                // read as false.
                client.Client.ReceiveTimeout = 1000;
                // A newline-terminated JSON command, the same format real keypad datagrams use.
                byte[] w = Encoding.UTF8.GetBytes("{\"WinNumber\":\"3\",\"Cmd\":\"W\"}\n");
                client.Send(w, w.Length, new IPEndPoint(IPAddress.Loopback, App.SoldeVik));
                try
                {
                    IPEndPoint from = null;
                    return client.Receive(ref from).Length > 0;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        [Fact]
        public void StartThread_ListensUntilStopThread_AndStartsAgain()
        {
            Fixture.Reset();
            // Two start and stop cycles show that StartThread works again after StopThread.
            for (int i = 0; i < 2; i++)
            {
                SvcManager.StartThread();
                // The listener comes up asynchronously, so the probe is retried for up to ten
                // seconds.
                Assert.True(Fixture.Until(KeypadAnswers, 10000));
                Assert.True(SvcManager.isRunning);
                SvcManager.StopThread();
                Assert.False(KeypadAnswers());
            }
            // with no hardware keypads the worker ends once the listener is up
            Fixture.Reset("physicalCall=false");
            SvcManager.StartThread();
            Assert.True(Fixture.Until(KeypadAnswers, 10000));
            SvcManager.StopThread();
            Assert.False(KeypadAnswers());
        }

        [Fact]
        public void ParseConfig_ReadsTheGlobalSettings()
        {
            // Only three settings are overridden. The other asserted values (virtual and physical
            // call on, Ding1, channel 1) come from the default config.
            Fixture.Reset("voiceTimes=3", "screenType=2", "needLogin=true");
            Assert.True(SvcManager.IsVirtualCall && SvcManager.IsPhysicalCall && SvcManager.NeedLogin);
            Assert.Equal(3, SvcManager.VoiceTimes);
            // screenType=2 maps to LED2.
            Assert.Equal(NYCommon.ScreenType.LED2, SvcManager.ScreenType);
            Assert.Equal(EDingType.Ding1, SvcManager.DingType);
            Assert.Equal(1, SvcManager.ServerConfig.Channel);
            // Screen templates hold a {ticket} placeholder.
            Assert.Equal("请{ticket}号", SvcManager.ScreenType_Call.First);
            Assert.Equal("暂停服务", SvcManager.ScreenType_Pause.Second);
        }

        [Fact]
        public void ParseConfig_UnknownScreenTypeIsAnError()
        {
            // An unmapped screen type makes Reset throw ExSys with the localized
            // systemadministrator text.
            ExSys ex = Assert.Throws<ExSys>(() => Fixture.Reset("screenType=9"));
            Assert.Equal(LocalizationManager.Get("systemadministrator"), ex.Message);
        }

        [Fact]
        public void Language_ChosenInTheDialogChangesTheAnswers()
        {
            Fixture.Reset();
            // Each language entry is "code|display name".
            Assert.Equal(new[] { "en-US|English", "zh-CN|简体中文" }, LocalizationManager.Languages);
            using (SetLanguageForm form = new SetLanguageForm(LocalizationManager.Language))
            {
                form.Show();
                // The dialog's control names are used exactly as they stand. Its selection starts
                // on the current language.
                ListBox list = (ListBox)form.Controls["lvLangusge"];
                Assert.Equal("简体中文", list.SelectedItem);
                list.SelectedIndex = list.Items.IndexOf("English");
                ((Button)form.Controls["btnEnter"]).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The dialog only returns its choice, and the new language takes effect only once
                // it is set here.
                LocalizationManager.Language = form.SelectLangusge;
            }
            try
            {
                // The unknown-window reply is now English, and a missing key comes back as the key
                // itself.
                Assert.Equal("The window does not exist", Fixture.Send("9", "T").Msg);
                Assert.Equal("nokey", LocalizationManager.Get("nokey"));
            }
            finally
            {
                // Restoring zh-CN keeps later tests comparing against Chinese text.
                LocalizationManager.Language = "zh-CN";
            }
        }

        [Fact]
        public void Monitoring_AddsARowThenUpdatesItInPlaceWithItsColour()
        {
            monitor = new Form();
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
            foreach (string name in new[] { "CallAddress", "Status", "WinNumber", "Ticket", "Message", "RefreshTime" })
            {
                // Column names must match the ones MonitoringManager fills in.
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = name, DataPropertyName = name });
            }
            monitor.Controls.Add(grid);
            monitor.Show();
            MonitoringManager.Register(grid);

            // The arguments are address, status code, window, ticket and message, as the cell
            // checks below bear out.
            MonitoringManager.Update("7", "T", "1", "A001", "");
            // Rows arrive asynchronously, so messages are pumped while waiting.
            Assert.True(Fixture.Until(() => { Application.DoEvents(); return grid.RowCount == 1; }));
            Assert.Equal(LocalizationManager.Get("call"), grid["Status", 0].Value);
            // Each code maps to a status text and a colour for the Ticket cell: S to Processing
            // and blue, E to timeout and red, N to idlenotlogin and green.
            foreach (var step in new[] { new { Code = "S", Text = "Processing", Colour = Color.Blue }, new { Code = "E", Text = "timeout", Colour = Color.Red }, new { Code = "N", Text = "idlenotlogin", Colour = Color.Green } })
            {
                MonitoringManager.Update("7", step.Code, "1", "A001", step.Code);
                // Every step writes its code into Message, which marks when that update has landed
                // in the same row.
                Assert.True(Fixture.Until(() => { Application.DoEvents(); return (string)grid["Message", 0].Value == step.Code; }));
                Assert.Equal(LocalizationManager.Get(step.Text), grid["Status", 0].Value);
                Assert.Equal(step.Colour, grid["Ticket", 0].Style.ForeColor);
            }
            // A new address adds a second row, and "L" shows as idlelogin.
            MonitoringManager.Update("10", "L", "2", "", "");
            Assert.True(Fixture.Until(() => { Application.DoEvents(); return grid.RowCount == 2; }));
            // rows are sorted by address in ordinal order: "10" before "7"; both keep text and colour
            Assert.Equal(new object[] { LocalizationManager.Get("idlelogin"), LocalizationManager.Get("idlenotlogin") }, new[] { grid["Status", 0].Value, grid["Status", 1].Value });
            Assert.Equal(new object[] { "1", "N" }, new[] { grid["WinNumber", 1].Value, grid["Message", 1].Value });
            Assert.Equal(new[] { Color.Green, Color.Green }, new[] { grid["Ticket", 0].Style.ForeColor, grid["Ticket", 1].Style.ForeColor });
        }

        [Fact]
        public void ParseCallAddress_ReadsChannelAndAddress_ZeroWhenBad()
        {
            int address, channel;
            // CallID "1|2" gives channel 1 and address 2, since the channel comes first.
            ProcessObj.ParseCallAddress(new queuewin { CallID = "1|2" }, out address, out channel);
            Assert.Equal(new[] { 2, 1 }, new[] { address, channel });
            // Empty, null, non-numeric, three-part and one-part ids all give zero for both values.
            foreach (string bad in new[] { "", null, "a|b", "1|2|3", "5" })
            {
                ProcessObj.ParseCallAddress(new queuewin { CallID = bad }, out address, out channel);
                Assert.Equal(new[] { 0, 0 }, new[] { address, channel });
            }
        }
    }
}
