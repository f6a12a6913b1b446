namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using SolteRen.ConMon;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.Severity;

    /// <summary> Device centric ConMon configuration command provider. </summary>
    /// <inheritdoc />
    [Export( typeof( Command ) )]
    internal class FormList : ProcessContext
    {
        /// <summary> Publish command to MEF-interested parties (diagnostic toolbar). </summary>
        /// <returns> The diagnostic toolbar factory for the command. </returns>
        public override CmdBase BuildCmd => new Cmd( "TXCon", "Send JalveVik control message(s).", SendMessages, MandatoryOperationNameArgument, MandatoryDeviceNameArgument);

        /// <summary> Send the test control messages of an operation to a named device. </summary>
        /// <param name="arguments"> Diagnostic provided user arguments containing the operation and device name. </param>
        private void SendMessages( UserArgumentValues arguments )
        {
            Operation operation;
            // UncheckGroup has already reported an unknown name, so this returns silently.
            if ( ( operation = UncheckGroup(arguments) ) == null ) { return; }

            // Ascertain that we can sample the behaviour of the message.
            Arguments testArguments = TestOperationArguments.GetTestArgs(operation);
            // Only operations with registered test arguments can be sent; the others stop here
            // with a message instead of composing from null.
            if ( testArguments == null ) { Console.WriteLine( "No test data defined for {0}", operation.GetType().Name ); return; }

            // Interrogate the message for desired format
            arguments.GetValueForArgument(DestinationDeviceNameArgumentName, out string destination);
            // One operation may compose into several messages; each is sent as its own control
            // request, in array order.
            TxMessage[] msgArray = this.FreeTemplate.ComposeMessages(operation, testArguments, destination);
            foreach ( TxMessage message in msgArray ) { ConMonClient.RequestSendControlMessage( new TxMessageRequest( message) ); }
        }
    }
}
