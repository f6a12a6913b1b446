using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A group of commands for configuring the reception of monitoring messages (RXMONitoring).
    /// </summary>
    internal class RxMonitoringCommand : ConMon.Command
    {
        /// <summary>
        /// Built once, so START and STOP are registered a single time under this level.
        /// </summary>
        private readonly CmdLevel _cmdLevel;

        internal RxMonitoringCommand()
        {
            // Groups START and STOP so that both share the RXMONitoring prefix.
            _cmdLevel = new CmdLevel("RXMONitoring",
                                  "Commands that configure the reception of monitoring messages.");
            _cmdLevel.AddCmd(new StartMonitoringCommand().Cmd);
            _cmdLevel.AddCmd(new StopMonitoringCommand().Cmd);
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            // Returns the level built in the constructor.
            get { return _cmdLevel; }
        }
    }
}
