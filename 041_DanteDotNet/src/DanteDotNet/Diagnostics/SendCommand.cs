using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A group of commands for sending ConMon messages.
    /// </summary>
    internal class SendCommand : ConMon.Command
    {
        /// <summary>
        /// Built once in the constructor, so every read of Cmd returns the same level with the same
        /// children.
        /// </summary>
        private readonly CmdLevel _cmdLevel;

        internal SendCommand()
        {
            // The four send commands are added in this order under the SEND level.
            _cmdLevel = new CmdLevel("SEND",
                                  "Commands that send ConMon messages.");

            _cmdLevel.AddCmd(new BroadcastCommand().Cmd);
            _cmdLevel.AddCmd(new ControlCommand().Cmd);
            _cmdLevel.AddCmd(new IdentifyCommand().Cmd);
            _cmdLevel.AddCmd(new StatusCommand().Cmd);
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            // Returns the shared level rather than a new Cmd, unlike the leaf commands.
            get { return _cmdLevel; }
        }
    }
}
