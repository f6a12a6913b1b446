using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// DspEngine's project feedback handler: the engine reconnects to its DSPs only once the wait for
    /// the console configuration has finished. Any other command, or that wait still running, leaves
    /// the handler subscribed and the engine untouched (no engine is made here: none exists, so a
    /// reconnection attempt would throw).
    /// </summary>
    public class AudioServerDspEngineTests
    {
        private static ServerCommandDataEventArgs Feedback(CommandType type, CommandState state)
        {
            return new ServerCommandDataEventArgs(new ServerCommandData { CmdType = type, State = state });
        }

        [Fact]
        public void DspReconnectionWaitsForTheFinishedConsoleConfiguration()
        {
            Assert.Null(Record.Exception(() => DspEngine.DspConnectionHandler(null, Feedback(CommandType.UserLoad, CommandState.CommandFinished))));
            Assert.Null(Record.Exception(() => DspEngine.DspConnectionHandler(null, Feedback(CommandType.WaitForConsoleConfig, CommandState.CommandExecuting))));
        }
    }
}
