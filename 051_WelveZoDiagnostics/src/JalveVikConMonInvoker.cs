/*
 * Exposes vendor diagnostic commands to a ConMon command interpreter through MEF composition.
 * VendorCommandLevel collects every exported Command, gathers each one's built sub-command under a
 * single "PRIRORA" level, and traces every instruction the MessageHandler reports. The concrete
 * commands either list the available operations, or look up an operation by name, take its
 * predefined test arguments, compose messages with the shared composer and pass each one to the
 * ConMon client as control or monitoring traffic. OperationCommand and MessageComposingCommand
 * provide the operation lookup and the composer through field imports, which MEF fills only after
 * the constructor runs, so neither can be used inside a constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;

using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(ICommand))]
    internal class VendorCommandLevel : ICommand
    {
    #region Private Methods

    #region static traceSource

        /// <summary>
        /// Shared by all instances; only OnReceivedInstruction writes to it, at Information level
        /// with event id 0.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Diagnostics");
    #endregion static traceSource

    #endregion Private Methods

    #region Public Methods

        private readonly CmdLevel commandLevel;

        [ImportingConstructor]
        public VendorCommandLevel(
            MessageHandler messageHandler, 
            [ImportMany] IEnumerable<Command> commands)
        {
            // Subscribing in the constructor means instructions are traced from the moment MEF
            // creates this object, before any command has been added.
            messageHandler.ReceivedInstruction += this.OnReceivedInstruction;

            this.commandLevel = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");

            // Each imported command contributes its sub-command to the "PRIRORA" level; a command
            // whose BuildCmd throws aborts construction of this level.
            foreach (Command command in commands)
                this.commandLevel.AddCmd(command.BuildCmd);
        }

        private void OnReceivedInstruction(object sender, InstructionEventArgs e)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}",
                                   e.Direction,
                                   e.ChannelType,
                                   e.Instruction);
        }

        /// <summary>
        /// The vendor level is added as one nested entry, so all vendor commands appear beneath
        /// "PRIRORA" rather than directly in the caller's level.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(this.commandLevel);
        }
    #endregion Public Methods
    }

    /// <summary>
    /// Reading BuildCmd on a subclass that does not override it always throws
    /// NotSupportedException, so such a type cannot produce a usable command.
    /// </summary>
    internal abstract class UnsupportedCommand : Command
    {
        protected UnsupportedCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }



    [Export(typeof(Command))]
    internal class ListOperationsCommand : Command
    {
    #region Private Methods

        /// <summary>
        /// Each operation is shown by its type name with every "Operation" occurrence removed, so a
        /// type GetStatusOperation prints as "GetStatus", a form that FindOperation accepts as an
        /// exact match.
        /// </summary>
        private void PrintOperations()
        {
            Console.WriteLine("PRIRORA vendor message operations:\n"
                              + this.operations.Select(m => m.GetType().Name.Replace("Operation", string.Empty)).AsString(true, false, " "));
        }
        #endregion Private Methods

    #region Public Methods

        private readonly OperationContainer operations;

        [ImportingConstructor]
        public ListOperationsCommand([Import] OperationContainer operations)
        {
            this.operations = operations;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("OPerations", "Print supported PRIRORA vendor operations", PrintOperations);
            }
        }
     #endregion Public Methods
    }

    [Export(typeof(Command))]
    internal class SendControlMessageCommand : MessageComposingCommand
    {
    #region Private Methods

        /// <summary>
        /// Only the predefined test arguments for the chosen operation are sent; the user supplies
        /// just the operation name and destination. When FindOperation returns null it has already
        /// reported the problem, or the name was absent, so this method returns without output.
        /// </summary>
        private void SendMessages(UserArgumentValues args)
        {
            var operation = this.FindOperation(args);

            if (operation == null)
                return;

            Arguments arguments = TestOperationArguments.GetTestArgs(operation);

            if (arguments == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            string destinationName;
            // The boolean result is ignored here; BuildCmd declares the device-name argument
            // mandatory for this command.
            args.GetValueForArgument(Command.DestinationDeviceNameArgumentName, out destinationName);

            // Composition may yield several messages, and each one goes out as a separate control
            // request in the order returned.
            foreach (TxMessage controlData in this.Composer.ComposeMessages(operation, arguments, destinationName))
            {
                ConMonClient.RequestSendControlMessage(new TxMessageRequest(controlData));
            }
        }
        #endregion Private Methods

    #region Public Methods

        public SendControlMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("TXCon", "Send PRIRORA vendor control message(s).", SendMessages, 
                               MandatoryOperationNameArgument, MandatoryDeviceNameArgument);
            }
        }
        #endregion Public Methods
    }


    /// <summary>
    /// Create and send a ConMon monitoring message, given a message operation name and parameters
    /// </summary>
    [Export(typeof(Command))]
    internal class SendMonitoringMessageCommand : MessageComposingCommand
    {
        #region Private Methods

        /// <summary>
        /// Follows the same steps as the control command, except that the destination argument is
        /// optional and it also decides which channel is used.
        /// </summary>
        private void SendMessages(UserArgumentValues args)
        {
            var operation = this.FindOperation(args);

            if (operation == null)
                return;
            
            Arguments arguments = TestOperationArguments.GetTestArgs(operation);

            if (arguments == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            string destinationName;
            args.GetValueForArgument(Command.DestinationDeviceNameArgumentName, out destinationName);


            TxMessage[] composeMessages = this.Composer.ComposeMessages(operation, arguments, destinationName);

            // A supplied device name selects unicast, and no name selects multicast; for example,
            // "TXMon" given only an operation name sends every composed message on the multicast
            // channel. All messages from one invocation share the same channel.
            ChannelType channel = destinationName != null ? ChannelType.ChannelUnicast : ChannelType.ChannelMulticast;

            foreach (TxMessage controlData in composeMessages)
            {
                ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(controlData), channel);
            }
        }
        #endregion Private Methods

        #region Public Methods

        public SendMonitoringMessageCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                // This command uses the switched device-name argument instead of the mandatory
                // one, and the channel choice in SendMessages depends on whether it produces a
                // name.
                return new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", SendMessages,
                               MandatoryOperationNameArgument, SwitchedDeviceNameArgument);
            }
        }
        #endregion Public Methods
    }

    internal abstract class OperationCommand : Command
    {
        #region Import(RequiredCreationPolicy=CreationPolicy.Shared)

        /// <summary>
        /// The Shared policy requires one shared container instance, so every operation command
        /// searches the same set of operations.
        /// </summary>
        [Import(RequiredCreationPolicy=CreationPolicy.Shared)]
        private OperationContainer operationContainer;
        #endregion Import(RequiredCreationPolicy=CreationPolicy.Shared)

        protected OperationCommand()
        {
        }

        /// <summary>
        /// Returns null in two cases: silently when no operation name was given, and after printing
        /// a message when no type name matches. The substring fallback uses string.Contains, which
        /// is case sensitive, so "get" does not match a type named GetStatusOperation.
        /// </summary>
        public Operation FindOperation(UserArgumentValues args)
        {
            string nameArg;

            if (!args.GetValueForArgument(Command.OperationNameArgumentName, out nameArg))
                return null;

            // An exact operation name (with or without the "Operation" suffix) is preferred;
            // otherwise matching is by substring of the type name, so a short name like "Get" selects
            // whichever matching operation the container enumerates first; an empty name matches
            // the first operation.
            Operation operation = this.operationContainer.FirstOrDefault(m => m.GetType().Name == nameArg || m.GetType().Name.Replace("Operation", string.Empty) == nameArg)
                                  ?? this.operationContainer.FirstOrDefault(m => m.GetType().Name.Contains(nameArg));

            if (operation == null)
            {
                Console.WriteLine("Unknown operation: " + nameArg);
                return null;
            }

            return operation;
        }
    }

    internal abstract class MessageComposingCommand : OperationCommand
    {
        #region Import(RequiredCreationPolicy=CreationPolicy.Shared)

        /// <summary>
        /// The Shared policy means every message-composing command uses the same composer instance.
        /// </summary>
        [Import(RequiredCreationPolicy=CreationPolicy.Shared)]
        private IComposesMessages composer;
        #endregion Import(RequiredCreationPolicy=CreationPolicy.Shared)

        protected MessageComposingCommand()
        {
        }

        #region Public Methods

        /// <summary>
        /// Remains null until MEF satisfies the field import, so it is only valid once composition
        /// of this object has finished.
        /// </summary>
        public IComposesMessages Composer
        {
            get
            {
                return this.composer;
            }
        }
        #endregion Public Methods
    }
}
