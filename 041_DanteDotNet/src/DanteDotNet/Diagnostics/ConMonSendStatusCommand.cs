/*
 * Implements a status send command. It passes the optional data bytes with the Status channel to
 * the base class routine, which wraps them in a monitoring request, submits it and traces the
 * response through its callback.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ConMonSendStatusCommand : ConMonMonitoringMessageCommand
    {
        public ConMonSendStatusCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STATus", "Send a multicast status message using PRIRORA vendor ID, optionally with data.", new CmdArgsDelegate(this.SendStatus), new Argument[]
                {
                   ConMon.Command.OptionalDataArgument
                });
            }
        }

        private void SendStatus(UserArgumentValues arguments)
        {
            SendMonitoringMessage(ChannelType.Status, ConMon.Command.ExtractOptionalData(arguments));
        }
    }
}
