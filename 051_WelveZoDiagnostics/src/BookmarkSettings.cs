/*
 * Defines the exported TXMon command, which follows the same lookup steps as TXCon. It composes
 * messages tagged "Diagnostics.SendMonitoringMessageCommand" and sends each one as a monitoring
 * message. Its device-name argument is switched rather than mandatory, so the name may be absent.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Diagnostics {
	[Export(typeof(Command))]
	internal class BookmarkSettings : DeploymentSettings
	{
		public BookmarkSettings()
		{
		}

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", GenerateStore, MandatoryOperationNameArgument, SwitchedDeviceNameArgument);
			}
		}

		
		/// <summary>
		/// Sends one or more monitoring messages, on multicast unless a device is named
		/// </summary>
		private void GenerateStore(UserArgumentValues outputID) {
			Operation operation = ProcessDrive(outputID);
			if (operation == null) return;

			var args = TestOperationArguments.GetTestArgs(operation);
			if (args == null) {
				System.Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
				return;
			}
			string deviceDnsName;
			outputID.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceDnsName);
			var messages = MessageComposer.Instance.ComposeMessages(operation, args, "Diagnostics.SendMonitoringMessageCommand", deviceDnsName);
			// When no device is named, deviceDnsName stays null and every message goes out on the
			// multicast channel. When a device is named, the messages go out on the monitoring
			// channel.
			var channel = deviceDnsName == null ? ChannelType.Multicast : ChannelType.Monitoring;
			foreach (var message in messages) {
				ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(message), channel, false);
			}
		}
	}
}
