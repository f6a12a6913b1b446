/*
 * Defines the STATus command, which hands optional user data to the inherited
 * SendMonitoringMessage on the Status channel, so the base class builds the message, queues it and
 * reports the result.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class StatusCommand : MonitoringMessageCommand
    {
        public StatusCommand() : base() { }

        public override CmdBase Cmd => new Cmd(
                    keyword: "STATus",
                    description: "Send a multicast status message using Contoso vendor ID, optionally with data.",
                    action: SendStatus,
                    arguments: new Argument[]
                    {
                        OptionalDataArgument
                    });

        void SendStatus(UserArgumentValues args)
        {
            SendMonitoringMessage(ChannelType.Status, ExtractOptionalData(args));
        }
    }
}
