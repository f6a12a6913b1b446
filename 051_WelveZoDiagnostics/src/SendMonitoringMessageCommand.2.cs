/*
 * Exports a TXMon console command that sends monitoring messages for one named operation. Like
 * TXCon, it resolves the operation through SelectQueue and uses generated test arguments. It
 * composes payloads with the flag set to false and sends each payload through ConMonClient's
 * monitoring request. The channel depends on whether a device name was given.
 */
using System;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.DanteDotNet.DanteAPI;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    class SendMonitoringMessageCommand : OperationCommand
    {
        public SendMonitoringMessageCommand()
        {
        }

        public override CmdBase BuildCmd { get { return new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", SendMonitoringMessage, MandatoryOperationNameArgument, SwitchedDeviceNameArgument); } }

        private void SendMonitoringMessage(UserArgumentValues userArgs)
        {
            // map operation name to operation
            Operation operation = SelectQueue(userArgs);

            if (operation == null)
            {
                return;
            }

            // get test arugment data for operation (test data is auto generated for each operation)
            Arguments args = TestOperationArguments.GetTestArgs(operation);

            if (args == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            // send monitoring message via ConMon
            string deviceName;

            // The device argument is a switch, so when the user leaves it out, deviceName is
            // expected to stay null, and that null selects the local monitoring channel below.
            userArgs.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            MessagePayload[] messagePayloads = MessageComposer.Instance.ComposeMessagePayloads(operation, args, false);

            // channel type is monitoring for local or explicit.
            ChannelType channelType = deviceName == null ? ChannelType.MonitoringLocal : ChannelType.MonitoringExplicit;

            foreach (MessagePayload messagePayload in messagePayloads)
            {
                var message = new TxMessage(deviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendMonitoringMessageCommand");
                var request = new TxMessageRequest(message);
                // One channelType applies to every payload of this command; for example, with no
                // device name given, all payloads go out as MonitoringLocal.
                ConMonClient.RequestSendMonitoringMessage(request, channelType, false);
            }
        }
    }
}
