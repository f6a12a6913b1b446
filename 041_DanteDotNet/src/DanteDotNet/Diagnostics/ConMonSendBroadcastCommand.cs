/*
 * Implements a broadcast send command. The optional data argument is extracted and passed with the
 * Broadcast channel to the shared monitoring-message routine in the base class, which builds the
 * request, submits it and traces the response through its callback.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ConMonSendBroadcastCommand : ConMonMonitoringMessageCommand
    {
        public ConMonSendBroadcastCommand()
        {
        }
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("BROADcast", "Send a broadcast message using PRIRORA vendor ID, optionally with data.", new CmdArgsDelegate(this.SendBroadcast), new Argument[]
                {
                   ConMon.Command.OptionalDataArgument
                });
            }
        }

        private void SendBroadcast(UserArgumentValues arguments)
        {
            SendMonitoringMessage(ChannelType.Broadcast, ConMon.Command.ExtractOptionalData(arguments));
        }
    }
}
