/*
 * Defines the exported TXCon command. It resolves an operation from the user's arguments and
 * fetches its test arguments. It then composes messages tagged
 * "Diagnostics.SendControlMessageCommand" for the named device and submits each one to
 * ConMonClient as a control message. A failed lookup prints to the console and returns before
 * anything is sent.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Diagnostics {
	[Export(typeof(Command))]
	internal class ActivatorSettings : DeploymentSettings
	{
		public ActivatorSettings()
		{
		}

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("TXCon", "Send PRIRORA vendor control message(s).", GenerateStore, MandatoryOperationNameArgument, MandatoryDeviceNameArgument);
			}
		}

		/// <summary>
		/// Sends the messages composed for an operation to a device as control messages
		/// </summary>
		private void GenerateStore(UserArgumentValues outputID) {
			Operation operation = ProcessDrive(outputID);
			if (operation == null) return;

			var args = TestOperationArguments.GetTestArgs(operation);
			if (args == null)
			{
				System.Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
				return;
			}
			string deviceDnsName;
			// The returned bool is ignored because BuildCmd declares the device argument as
			// mandatory.
			outputID.GetValueForArgument(DestinationDeviceNameArgumentName, out deviceDnsName);
			foreach (var message in MessageComposer.Instance.ComposeMessages(operation, args, "Diagnostics.SendControlMessageCommand", deviceDnsName))
			{
				ConMonClient.RequestSendControlMessage(new TxMessageRequest(message), false);
			}
		
		}
	}
}
