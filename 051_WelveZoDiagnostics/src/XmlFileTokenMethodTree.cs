/*
 * Exports the TXCon console command, which sends test control messages for a named operation to a
 * device. It follows the same steps as TXMon: it resolves the operation via CloneOutline, gets
 * canned arguments from TestOperationArguments and composes with MessageComposer. Unlike TXMon, it
 * composes with isSet true and sends each message as a control request with no channel choice.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Messaging;

    [Export(typeof(Command))]
    internal class XmlFileTokenMethodTree : FileDesignerMethodTree
    {
        public XmlFileTokenMethodTree()
        {
        }

        /// <summary>
        /// Unlike TXMon, which uses SwitchedDeviceNameArgument, the device argument here is
        /// MandatoryDeviceNameArgument.
        /// </summary>
        public override CmdBase BuildCmd => new Cmd(
                                                name: "TXCon",
                                                helpText: "Send PRIRORA vendor control message(s).",
                                                cmdArgsDelegate: this.ReduceAddin,
                                                mandatoryArguments: new[]
                                                {
                                                    MandatoryOperationNameArgument,
                                                    MandatoryDeviceNameArgument
                                                });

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
            // The destination is still read under DestinationDeviceNameArgumentName, and whether
            // the read succeeded is not checked before the value goes to the composer.
            outputCollection.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDevice);

            // Arguments are positional here, in the same order as TXMon's named call: trace
            // source, then isSet as true, then the destination device.
            var messages = MessageComposer.Instance.ComposeMessages(operation, command, "Diagnostics.SendControlMessageCommand", true, destinationDevice);
            foreach (var message in messages)
            {
                // Each composed message becomes its own control request, sent in the order
                // returned, with no unicast or multicast choice passed.
                ConMonClient.RequestSendControlMessage(new SolteRen.ConMon.TxMessageRequest(message), false);
            }
        }
    }
}
