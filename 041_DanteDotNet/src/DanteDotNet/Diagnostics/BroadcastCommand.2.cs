using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to send a broadcast message to all devices.
    /// </summary>
    internal class BroadcastCommand : MonitoringCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BroadcastCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // The broadcast takes no device argument; only optional data is accepted.
                return new Cmd("BROADcast",
                                       "Send a broadcast message using JalveVik ID, optionally with data.",
                                       SendBroadcast,
                                       OptionalDataArgument);
            }
        }

        private void SendBroadcast(UserArgumentValues args)
        {
            // Broadcast goes through the shared monitoring path, so it differs from STATus only in
            // channel type.
            SendMonitoringMessage(ChannelType.Broadcast, ExtractOptionalData(args));
        }
    }
}
