/*
 * Exports the TXMon console command, which sends test monitoring messages for a named operation.
 * The handler resolves the operation through the base class's CloneOutline and fetches canned
 * arguments from TestOperationArguments. It then composes messages with MessageComposer and hands
 * each one to ConMonClient, on a unicast or multicast channel.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Messaging;

    [Export(typeof(Command))]
    internal class ConnectionInvokerMethodTree : FileDesignerMethodTree
    {
        public ConnectionInvokerMethodTree()
        {
        }

        public override CmdBase BuildCmd => new Cmd(
                                                name: "TXMon",
                                                helpText: "Send PRIRORA vendor monitor message(s).",
                                                cmdArgsDelegate: this.ReduceAddin,
                                                mandatoryArguments: new[]
                                                {
                                                    MandatoryOperationNameArgument,
                                                    SwitchedDeviceNameArgument
                                                });

        /// <summary>
        /// Each failure path returns before anything is sent. CloneOutline already prints its own
        /// error, so a null operation returns without a second message.
        /// </summary>
        private void ReduceAddin(UserArgumentValues outputCollection)
        {
            var operation = this.CloneOutline(outputCollection);
            if (operation == null)
            {
                return;
            }

            var command = TestOperationArguments.GetTestArgs(operation);
            if (command == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            var destinationDevice = default(string);
            // The return value is not checked, so the channel choice below depends only on whether
            // the out value is null.
            outputCollection.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDevice);

            // isSet is false here, while the TXCon command passes true along with a
            // control-message trace source.
            var messages = MessageComposer.Instance.ComposeMessages(operation, command, traceSource: "Diagnostics.SendMonitoringMessageCommand", isSet: false, destinationDevice: destinationDevice);
            // A named device selects the unicast channel; with no device the messages go out on the
            // multicast channel.
            var channelType = destinationDevice != null ? ChannelType.Unicast : ChannelType.Multicast;

            foreach (var message in messages)
            {
                // Each composed message goes out as its own request, in the order ComposeMessages
                // returned them, all on the same channel type.
                ConMonClient.RequestSendMonitoringMessage(new SolteRen.ConMon.TxMessageRequest(message), channelType, false);
            }
        }
    }
}
