/*
 * Exports a command that sends vendor monitoring messages built from canned test arguments. It
 * follows the same steps as the control command: resolve the operation, fetch its test data and
 * compose the messages. Whether a destination device name was read decides which channel every
 * message goes out on. If no operation or no test data is found, nothing is sent.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Diagnostics
{

	/// <summary>
	/// Command that sends a monitoring message.
	/// </summary>
	[Export(typeof(Command))]
	internal class TxMonitorCommand : CommandInfo
	{

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TxMonitorCommand()
		{}

		/// <inheritdoc />
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", SendMonitorMessages,
				               new[] { MandatoryOperationNameArgument, SwitchedDeviceNameArgument });
			}
		}

		private void SendMonitorMessages(UserArgumentValues userArguments)
		{
			var operation = OpenWindow(userArguments);
			if (operation == null)
				return;

			var args = TestOperationArguments.GetTestArgs(operation);
			// Without test data for the operation, only its type name is reported.
			if (args == null) {
				Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
				return;
			}

			string destinationDeviceName;
			userArguments.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDeviceName);

			TxMessage[] messages = TestEmulator.ComposeMessages(operation, args, destinationDeviceName);
			// If a device name was read, the messages go on the Device channel; if the value is
			// null, they go on the Domain channel and the composer also gets a null destination.
			ChannelType channelType = destinationDeviceName != null ? ChannelType.Device : ChannelType.Domain;
			// The same channel type applies to every composed message.
			foreach (var message in messages)
				ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(message), channelType);
		}

	}
}
