/*
 * Exported TXMon command that sends an operation's test arguments as JalveVik monitoring messages.
 * It follows the same resolve, test-data and compose steps as TXCon, but its device name is
 * optional and also decides the channel.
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
	[Export(typeof(Command))]
	class SendMonitoringMessageCommand : OperationCommand
	{
	    public SendMonitoringMessageCommand()
	    {}

	    /// <summary>
	    /// The device name is a switched argument here, unlike TXCon's mandatory one.
	    /// </summary>
	    public override CmdBase BuildCmd => new Cmd ("TXMon", "Send JalveVik monitor message(s).",
	                SendMonitoringMessages,
			        new[]
			        {
			            MandatoryOperationNameArgument,
			            SwitchedDeviceNameArgument,
			        });
	    
        private void SendMonitoringMessages(UserArgumentValues args)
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
            var payLoads = MessageComposer.Instance.ComposeMessagePayloads (operation, arguments, false);
            // A null destination selects NetworkConfiguration, and any other value selects
            // PeerStatus. The channel is chosen once and used for every payload.
            var channelType = destinaton == null ? ChannelType.NetworkConfiguration : ChannelType.PeerStatus;
            foreach (var payLoad in payLoads)
            {
                // Each payload is sent as a separate request on that channel, with the destination
                // passed through as read, including null.
                ConMonClient.RequestSendMonitoringMessage (new TxMessageRequest (new TxMessage (destinaton, Constants.JalveVikId, payLoad, "Diagnostics.SendMonitoringMessageCommand")), channelType, false);
            }
		}
	}
}
