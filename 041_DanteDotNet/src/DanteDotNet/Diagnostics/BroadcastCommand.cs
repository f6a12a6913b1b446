/*
 * Defines the BROADcast command, which passes any optional data from the user's arguments to the
 * inherited SendMonitoringMessage on the Broadcast channel, so the base class builds, queues and
 * reports the message.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class BroadcastCommand : MonitoringMessageCommand
    {
        public BroadcastCommand() { }

        public override CmdBase Cmd => new Cmd(
                    keyword: "BROADcast",
                    description: "Send a broadcast message using Contoso vendor ID, optionally with data.",
                    action: Broadcast,
                    arguments: new Argument[]
                    {
                        OptionalDataArgument
                    });

        void Broadcast(UserArgumentValues args)
        {
            SendMonitoringMessage(SolteRen.ConMon.ChannelType.Broadcast, ExtractOptionalData(args));
        }
    }
}
