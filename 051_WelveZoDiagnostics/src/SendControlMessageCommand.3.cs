/*
 * Implements the "TXCon" console command. It resolves the named operation, takes that operation's
 * predefined test arguments, composes control payloads from them and asks ConMon to send one
 * control message per payload to the named device. An unresolved operation or missing test data
 * ends the command before anything is sent.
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

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof (Command))]
    internal class SendControlMessageCommand : OperationCommand
    {
        public SendControlMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("TXCon", "Send PRIRORA vendor control message(s).", SendMessages, MandatoryOperationNameArgument, MandatoryDeviceNameArgument);
            }
        }

        private void SendMessages(UserArgumentValues userArguments)
        {
            var operation = GetOperation(userArguments);
            if (operation == null)
                return;

            // Argument values come from test data, not from the user. A null result means no test
            // data is defined for this operation type.
            Arguments testArgs = TestOperationArguments.GetTestArgs(operation);
            if (testArgs == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            string deviceName;
            // The boolean result is ignored, so deviceName is whatever the out parameter holds
            // after the call.
            userArguments.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceName);

            // The composer is passed true here, where TXMon passes false; this is the only
            // difference between the two composition calls.
            foreach (var payload in MessageComposer.Instance.ComposeMessagePayloads(operation, testArgs, true))
            {
                // Each payload becomes its own TxMessage to deviceName with Constants.JalveVikId,
                // tagged with this command's name as the source.
                var message = new TxMessage(deviceName, Constants.JalveVikId,
                    payload, "Diagnostics.SendControlMessageCommand");
                ConMonClient.RequestSendControlMessage(new TxMessageRequest(message), false);
            }
        }
    }
}
