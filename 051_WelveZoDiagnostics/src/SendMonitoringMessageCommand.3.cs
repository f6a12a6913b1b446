/*
 * Implements the "TXMon" console command, which follows the same steps as TXCon but sends the
 * composed payloads through ConMon's monitoring-message request. The device argument decides the
 * channel. With a device name, messages go out on Firstchannel. When deviceName is null, they go
 * out on the Common channel.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using ChannelType = SolteRen.ConMon.ChannelType;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof (Command))]
    internal class SendMonitoringMessageCommand : OperationCommand
    {
        public SendMonitoringMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get { return new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", SendMessages, MandatoryOperationNameArgument, SwitchedDeviceNameArgument); }
        }

        private void SendMessages(UserArgumentValues userArguments)
        {
            var operation = GetOperation(userArguments);
            if (operation == null)
                return;

            Arguments testArgs = TestOperationArguments.GetTestArgs(operation);
            if (testArgs == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            string deviceName;
            // The boolean result is ignored. A null deviceName is the only value that selects the
            // Common channel below.
            userArguments.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            // False here versus true in TXCon is the only difference between their composition
            // calls.
            var payloads = MessageComposer.Instance.ComposeMessagePayloads(operation, testArgs, false);
            // For example, "TXMon" with a device name sends on Firstchannel, while a null
            // deviceName sends on Common.
            var channelType = deviceName != null ? ChannelType.Firstchannel : ChannelType.Common;

            foreach (var payload in payloads)
            {
                // A null deviceName is passed to TxMessage unchanged for the Common channel case.
                var message = new TxMessage(deviceName, Constants.JalveVikId,
                    payload, "Diagnostics.SendMonitoringMessageCommand");
                ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(message), channelType, false);
            }
        }
    }
}
