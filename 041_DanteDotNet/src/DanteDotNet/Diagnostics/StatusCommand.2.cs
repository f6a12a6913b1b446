using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to send a status message.
    /// </summary>
    internal class StatusCommand : MonitoringCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StatusCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // Same argument set as BROADcast; only the channel type differs.
                return new Cmd("STATus",
                                       "Send a multicast status message using JalveVik ID, optionally with data.",
                                       SendStatus,
                                       OptionalDataArgument);
            }
        }

        private void SendStatus(UserArgumentValues args)
        {
            // Uses the shared monitoring path with the Status channel.
            SendMonitoringMessage(ChannelType.Status, ExtractOptionalData(args));
        }
    }
}
