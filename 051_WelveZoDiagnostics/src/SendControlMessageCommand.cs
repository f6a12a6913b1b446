/*
 * Exported TXCon command that sends an operation's predefined test arguments as JalveVik control
 * messages to a device. The base class resolves the operation, its test arguments are looked up,
 * MessageComposer builds the payloads, and ConMonClient submits each payload.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Diagnostics
{
	[Export (typeof (Command))]
	class SendControlMessageCommand : OperationCommand
	{
		public SendControlMessageCommand()
        {}

	    /// <summary>
	    /// Both the operation name and the device name are mandatory arguments here.
	    /// </summary>
	    public override CmdBase BuildCmd => new Cmd ("TXCon",
		    "Send JalveVik control message(s).",
	        SendControlMessages,
	        new[]
	        {
	            MandatoryOperationNameArgument,
	            MandatoryDeviceNameArgument
	        });


        private void SendControlMessages(UserArgumentValues args)
        {
            var operation = GetOperation(args);
            if (operation == null)
            {
                return;
            }

            // An operation with no test data ends the command after printing a notice.
            var arguments = TestOperationArguments.GetTestArgs (operation);
            if (arguments == null)
            {
                Console.WriteLine ("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            string destinaton;
            args.GetValueForArgument(DestinationDeviceNameArgumentName, out destinaton);
            // Passes true to ComposeMessagePayloads, whereas the monitoring command passes false.
            // Each composed payload is sent as its own request.
            foreach (var payLoad in MessageComposer.Instance.ComposeMessagePayloads (operation, arguments, true))
            {
                ConMonClient.RequestSendControlMessage (new TxMessageRequest (new TxMessage (destinaton, Constants.JalveVikId, payLoad, "Diagnostics.SendControlMessageCommand")), false);
            }
        }
	}
}
