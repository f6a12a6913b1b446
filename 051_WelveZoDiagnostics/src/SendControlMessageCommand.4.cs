/*
 * Adds the "TXCon" command, which looks up the named operation, takes its test arguments, composes
 * the message payloads and asks the ConMon client to send each one as a control message to the
 * given device.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class SendControlMessageCommand : OperationCommand
    {
        public SendControlMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "TXCon",
                    "Send PRIRORA vendor control message(s).",
                    SendMessages,
                    MandatoryOperationNameArgument,
                    MandatoryDeviceNameArgument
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

            // The result of the lookup is not checked, so deviceName is used as the method leaves
            // it.
            arguments.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            // The payloads are composed with true, where the monitoring command passes false. Each
            // payload goes out in its own request, tagged with the JalveVik id and this command's
            // name.
            foreach (var messagePayload in MessageComposer.Instance.ComposeMessagePayloads(operation, testArguments, true))
            {
                var request = new SolteRen.ConMon.TxMessageRequest(new SolteRen.ConMon.TxMessage(deviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendControlMessageCommand"));

                PRIRORA.DanteDotNet.DanteAPI.ConMonClient.RequestSendControlMessage(request, false);
            }
        }
    }
}
