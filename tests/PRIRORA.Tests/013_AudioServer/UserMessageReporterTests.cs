using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The user message reporter that the live audio server's core registrations hand SolraLor's allowed
    /// devices list: its messages reach the status bar (216's display recorder, shared with its tests).
    /// </summary>
    [Collection("Console")]
    public class UserMessageReporterTests
    {
        [Fact]
        public void AMessageReportedToTheUserIsShownOnTheStatusBar()
        {
            var shown = PRIRORA.Tests.StatusBarLib.StatusBarTests.s_statusBar.Value.Item2;
            int before = shown.Messages.Length;

            IReportsUserMessages reporter = new UserMessageReporter();
            reporter.SendMessage(new WarningMsgEventArgs("Device not on the allowed list."));

            Assert.Equal(new[] { "Device not on the allowed list." }, shown.Messages.Skip(before).OfType<WarningMsgEventArgs>().Select(m => m.Message));
        }
    }
}
