/*
 * Exports a TXCon console command that sends control messages for one named operation to a named
 * device. The operation is resolved by name through SelectQueue and filled with generated test
 * arguments from TestOperationArguments. MessageComposer turns it into one or more payloads, and
 * each payload is wrapped in its own TxMessage and handed to ConMonClient as a separate control
 * request.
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
    class SendControlMessageCommand : OperationCommand
    {
        public SendControlMessageCommand()
        {
        }

        public override CmdBase BuildCmd { get { return new Cmd("TXCon", "Send PRIRORA vendor control message(s).", SendControlMessage, MandatoryOperationNameArgument, MandatoryDeviceNameArgument); } }

        void SendControlMessage(UserArgumentValues userArgs)
        {
            // map operation name to operation
            Operation operation = SelectQueue(userArgs);

            // SelectQueue returns null both when the operation argument is absent and when no
            // operation type name contains it; only the second case prints a message.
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

            // send control message via ConMon
            string deviceName;

            // The return value is not checked here because BuildCmd declares the device name
            // argument as mandatory.
            userArgs.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            // The flag is true here, while the monitoring command passes false for the same call.
            MessagePayload[] messagePayloads = MessageComposer.Instance.ComposeMessagePayloads(operation, args, true);

            foreach (MessagePayload messagePayload in messagePayloads)
            {
                var message = new TxMessage(deviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendControlMessageCommand");
                var request = new TxMessageRequest(message);
                ConMonClient.RequestSendControlMessage(request, false);
            }
        }
    }
}
