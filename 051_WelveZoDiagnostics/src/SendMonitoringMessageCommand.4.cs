/*
 * Adds the "TXMon" command, which composes the named operation's test payloads and sends each one
 * as a monitoring message. The device name is a switched argument here, and whether it was given
 * chooses the channel.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class SendMonitoringMessageCommand : OperationCommand
    {
        public SendMonitoringMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "TXMon",
                    "Send PRIRORA vendor monitor message(s).",
                    SendMessages,
                    MandatoryOperationNameArgument,
                    SwitchedDeviceNameArgument
                    );
            }
        }

        private void SendMessages(UserArgumentValues arguments)
        {
            var operation = FindOperation(arguments);

            if (operation == null)
            {
                return;
            }

            // An operation with no test arguments is reported by its type name and nothing is
            // sent.
            var testArguments = TestOperationArguments.GetTestArgs(operation);

            if (testArguments == null)
            {
                System.Console.WriteLine("No test data defined for {0}", operation.GetType().Name);

                return;
            }

            string deviceName;

            arguments.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            // The payloads are composed with false, where the control command passes true.
            var payloads = MessageComposer.Instance.ComposeMessagePayloads(operation, testArguments, false);

            // A device name sends the messages on the Secondary channel; without one, deviceName
            // is null and the Default channel is used, for example "TXMon Ping" with no device
            // goes to Default.
            var channelType = deviceName != null ? SolteRen.ConMon.ChannelType.Secondary : SolteRen.ConMon.ChannelType.Default;

            foreach (var messagePayload in payloads)
            {
                // Each payload gets its own request carrying the same device name, JalveVik id and
                // source tag.
                var request = new SolteRen.ConMon.TxMessageRequest(new SolteRen.ConMon.TxMessage(deviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendMonitoringMessageCommand"));

                PRIRORA.DanteDotNet.DanteAPI.ConMonClient.RequestSendMonitoringMessage(request, channelType, false);
            }
        }
    }
}
