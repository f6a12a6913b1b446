/*
 * Exposes console diagnostic commands that send JalveVik control and monitoring messages through
 * the Dante ConMon client. MEF composition supplies every exported Command to JalveVikCommands,
 * which builds them into one command level that the host adds with AddToLevel. The send commands
 * resolve an operation from the user's name argument through OperationContainer, fetch its test
 * arguments, compose payloads with MessageComposer and send one request per payload.
 * JalveVikCommands also traces every instruction reported by the MessageHandler singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
    #region UnsupportedCommand class

    /// <summary>
    /// Subclasses inherit a BuildCmd that throws NotSupportedException, so they cannot be turned
    /// into a console command.
    /// </summary>
    internal abstract class UnsupportedCommand : Command
    {
        protected UnsupportedCommand()
        {
        }

        public override CmdBase BuildCmd { get { throw new NotSupportedException(); } }
    }

    #endregion

    [Export(typeof(ICommand))]
    internal class JalveVikCommands : ICommand
    {
        private readonly CmdLevel _commandLevel;

        [ImportingConstructor]
        public JalveVikCommands([ImportMany] IEnumerable<Command> commands)
        {
            // The singleton's event now references this instance, and each instruction it raises
            // is traced at Information level.
            MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;

            _commandLevel = new CmdLevel("PRIRORA", "JalveVik ConMon commands");

            // Every exported Command is built into the one "PRIRORA" level, so an exported command
            // whose BuildCmd throws stops construction of this class.
            foreach( Command command in commands )
                _commandLevel.AddCmd( command.BuildCmd );
        }

        /// <summary>
        /// Shared by all instances; the handler below is its only user in this code.
        /// </summary>
        static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Diagnostics");

        private void OnReceivedInstruction(object sender, InstructionEventArgs e)
        {
            trace.TraceEvent( TraceEventType.Information, 0, "JalveVik message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType, e.Instruction );
        }

        public void AddToLevel(CmdLevel level)
        {
            // Adds the whole "PRIRORA" sub-level, so all vendor commands appear under it rather than
            // directly in the given level.
            level.AddCmd( _commandLevel );
        }
    }

    #region OperationCommand class

    internal abstract class OperationCommand : Command
    {
        protected OperationCommand()
        {
        }

        /// <summary>
        /// Returns null when the operation-name argument is absent or nothing matches; only the
        /// unknown-name case prints a message, so callers just stop on null.
        /// </summary>
        public Operation GetOperation(UserArgumentValues argValues)
        {
            string operationName;

            bool operationNameExists = argValues.GetValueForArgument( OperationNameArgumentName, out operationName );

            if( !operationNameExists )
                return null;

            // The match is a case-sensitive substring test on the type name, and the first match
            // in container order wins, so "Status" selects the first type whose name contains
            // "Status", even if a later type matches more closely.
            Operation operation = OperationContainer.Instance.FirstOrDefault( o => o.GetType().Name.Contains( operationName ) );

            if( operation == null )
            {
                Console.WriteLine( "Unknown operation: " + operationName );

                return null;
            }
            return operation;
        }
    }

    #endregion

    [Export(typeof(Command))]
    internal class ListOperationsCommand : Command
    {
        public override CmdBase BuildCmd { get { return new Cmd("OPerations", "Print supported JalveVik operations", PrintOperations); } }

        private void PrintOperations()
        {
            // Every "Operation" in each type name is removed, and the shorter name still works as
            // input to GetOperation's substring match.
            Console.WriteLine( "JalveVik message operations:\n" + OperationContainer.Instance.Select( o => o.GetType().Name.Replace( "Operation", string.Empty ) ).AsString( true, false, " ", null, null ) );
        }
    } // class

    [Export(typeof(Command))]
    internal class SendControlMessageCommand : OperationCommand
    {
        /// <summary>
        /// Both arguments are mandatory, so the device name read in SendControlMessages is supplied
        /// by the user.
        /// </summary>
        public override CmdBase BuildCmd { get { return new Cmd("TXCon", "Send JalveVik control message(s).", SendControlMessages, new Argument[] { MandatoryOperationNameArgument, MandatoryDeviceNameArgument }); } }

        private void SendControlMessages( UserArgumentValues argValues )
        {
            Operation operation = GetOperation( argValues );

            if( operation == null )
                return;

            // Only operations with test data defined in TestOperationArguments can be sent; a null
            // result ends the command after a message.
            Arguments testArgs = TestOperationArguments.GetTestArgs( operation );

            if( testArgs == null )
            {
                Console.WriteLine( "No test data defined for {0}", operation.GetType().Name );
                return;
            }

            string destinationDeviceName;
            argValues.GetValueForArgument( DestinationDeviceNameArgumentName, out destinationDeviceName );

            // The composer is passed true here and false for monitoring messages. Each payload
            // becomes a separate request to the named device.
            foreach( ConMon.MessagePayload messagePayload in MessageComposer.Instance.ComposeMessagePayloads( operation, testArgs, true ) )
            {
                DanteAPI.ConMonClient.RequestSendControlMessage( new ConMon.TxMessageRequest( new ConMon.TxMessage( destinationDeviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendControlMessageCommand" ) ), false );
            }
        }
    }

    [Export(typeof(Command))]
    internal class SendMonitoringMessageCommand : OperationCommand
    {
        /// <summary>
        /// The device name is a switched argument, so it may be omitted.
        /// </summary>
        public override CmdBase BuildCmd { get { return new Cmd("TXMon", "Send JalveVik monitor message(s).", SendMonitoringMessages, new Argument[] { MandatoryOperationNameArgument, SwitchedDeviceNameArgument }); } }

        private void SendMonitoringMessages( UserArgumentValues argValues )
        {
            Operation operation = GetOperation( argValues );

            if( operation == null )
                return;

            Arguments testArgs = TestOperationArguments.GetTestArgs( operation );

            if( testArgs == null )
            {
                Console.WriteLine( "No test data defined for {0}", operation.GetType().Name );
                return;
            }

            string destinationDeviceName;
            argValues.GetValueForArgument( DestinationDeviceNameArgumentName, out destinationDeviceName );

            ConMon.MessagePayload[] messagePayloads = MessageComposer.Instance.ComposeMessagePayloads( operation, testArgs, false );

            // With a device name the messages go unicast to that device; without one they are
            // multicast. The same channel type is used for every payload.
            ConMon.ChannelType channelType = (destinationDeviceName != null) ? ConMon.ChannelType.Unicast : ConMon.ChannelType.Multicast;

            foreach( ConMon.MessagePayload messagePayload in messagePayloads )
            {
                DanteAPI.ConMonClient.RequestSendMonitoringMessage( new ConMon.TxMessageRequest( new ConMon.TxMessage( destinationDeviceName, Constants.JalveVikId, messagePayload, "Diagnostics.SendMonitoringMessageCommand" ) ), channelType, false );
            }
        }
    } // class
} // namespace

// file eof
