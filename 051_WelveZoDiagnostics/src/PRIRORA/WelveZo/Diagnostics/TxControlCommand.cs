/*
 * Exports a command that sends vendor control messages built from canned test arguments. The
 * handler resolves an operation from the user's arguments through OpenWindow and looks up that
 * operation's test arguments. The composer shared through CommandInfo then builds the messages for
 * the destination device, and each one is queued through ConMonClient as a control message. If no
 * operation or no test data is found, the run ends without sending anything.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Diagnostics
{

	/// <summary>
	/// Command that sends a control message.
	/// </summary>
	[Export(typeof(Command))]
	internal class TxControlCommand : CommandInfo
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public TxControlCommand()
		{}

		/// <inheritdoc />
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("TXCon", "Send PRIRORA vendor control message(s).", SendControlMessages,
				               new[] { MandatoryOperationNameArgument, MandatoryDeviceNameArgument });
			}
		}

		private void SendControlMessages(UserArgumentValues userArguments)
		{
			var operation = OpenWindow(userArguments);
			// A null operation ends the command before any test data is read.
			if (operation == null)
				return;

			var args = TestOperationArguments.GetTestArgs(operation);
			if (args == null) {
				// Operations with no registered test data are reported by type name and skipped.
				Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
				return;
			}

			string destinationDeviceName;
			userArguments.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDeviceName);

			// One operation may yield several messages, and each is sent as its own request in
			// array order.
			TxMessage[] messages = TestEmulator.ComposeMessages(operation, args, destinationDeviceName);
			foreach (var message in messages) {
				ConMonClient.RequestSendControlMessage(new TxMessageRequest(message));
			}
		}

	}
}
