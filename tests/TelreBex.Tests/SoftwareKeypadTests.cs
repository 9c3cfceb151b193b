namespace TelreBex.Tests
{
    using System.IO;
    using Queue.Engine.API;
    using Queue.Helper;
    using TelreBex.Services;
    using Xunit;

    public class SoftwareKeypadTests
    {
        public SoftwareKeypadTests()
        {
            AppEngineWCF.Load(Path.Combine(FileHelper.AssemblyFolder, "engine.json"));
            DBManager.ClearAllObjs();
            SvcManager.ParseConfig();
        }

        private static ResponseModel Send(string winNumber, string cmd)
        {
            ResponseModel response;
            SvcManager.VirtualCall(new RequestModel { WinNumber = winNumber, Cmd = cmd }, out response);
            return response;
        }

        [Fact]
        public void Call_AnswersTopTicketOfWindow()
        {
            ResponseModel r = Send("3", "T");
            Assert.True(r.Success, r.Msg);
            Assert.Equal("B002", r.Data);
        }
    }
}
