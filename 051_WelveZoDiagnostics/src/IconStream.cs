using System;
namespace PRIRORA.WelveZo.Diagnostics
{
    using System.ComponentModel.Composition;
    using SolteRen.ConMon;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Implementation.Operations;

    /// <summary> Device centric ConMon monitoring command provider. </summary>
    /// <inheritdoc />
    [Export( typeof( Command ) )]
    internal class IconStream : ProcessContext
    {
        /// <summary> Publish command to MEF-interested parties (diagnostic toolbar). </summary>
        /// <returns> The diagnostic toolbar factory for the command. </returns>
        public override CmdBase BuildCmd => new Cmd( "TXMon", "Send JalveVik monitor message(s).", SendMessages, MandatoryOperationNameArgument, SwitchedDeviceNameArgument);

        /// <summary> Send the test monitoring messages of an operation, optionally to a named device. </summary>
        /// <param name="arguments"> Diagnostic provided user arguments containing the operation and optional device name. </param>
        private void SendMessages(UserArgumentValues arguments)
        {
            // Parse request
            var operation = UncheckGroup(arguments);
            // UncheckGroup has already reported an unknown name, so this returns silently.
            if (operation == null) { return; }

            // Ascertain that we can sample the behaviour of the message.
            Arguments testArguments = TestOperationArguments.GetTestArgs(operation);
            // Only operations with registered test arguments can be sent; the others stop here
            // with a message instead of composing from null.
            if (testArguments == null) { Console.WriteLine("No test data defined for {0}", operation.GetType().Name); return; }

            // Interrogate the message for desired format
            arguments.GetValueForArgument(DestinationDeviceNameArgumentName, out string destination);
            TxMessage[] messages = this.FreeTemplate.ComposeMessages(operation, testArguments, destination);
            // A named device sends on the secondary channel; without one the messages go out on
            // the primary channel.
            ChannelType channelType = destination != null ? ChannelType.Secondary : ChannelType.Primary;
            // Every composed message uses the same channel, and they are sent in array order.
            foreach (TxMessage message in messages) { ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(message), channelType); }
        }
    }
}
