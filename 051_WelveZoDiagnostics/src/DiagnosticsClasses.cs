/*
 * Builds a console command group for exercising message operations. A composed root level gathers
 * every exported Command's built command under one "PRIRORA" level and logs each instruction the
 * message handler reports. One command lists the known operations. Two others pick an operation by
 * a fragment of its type name, fetch its test arguments, compose payloads and ask the ConMon
 * client to send them. The send commands share operation lookup through a common base and differ
 * in the composer flag and in how the destination and channel are chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// Reading BuildCmd throws NotSupportedException unless a subclass overrides it. The root level
    /// reads BuildCmd of every imported command in its constructor, so an exported subclass that
    /// keeps this getter would make that construction throw.
    /// </summary>
    internal abstract class UnsupportedCommand : Command
    {
        protected UnsupportedCommand() : base ()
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

    /// <summary>
    /// Exported as the root of the PRIRORA command group; every exported Command is composed into it
    /// when this is constructed.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class JalveVikCommandLevel : ICommand
    {
        private readonly CmdLevel cmdLevel;

        [ImportingConstructor]
        public JalveVikCommandLevel([ImportMany] IEnumerable<Command> commands)
        {
            // The handler is an instance method, so this subscription keeps the instance
            // referenced by the singleton's event for as long as the singleton lives.
            MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;
            cmdLevel = new CmdLevel("PRIRORA", "JalveVik ConMon commands");

            // Sub-commands are added in the order the imports are enumerated, and each BuildCmd
            // getter is read exactly once here.
            foreach (Command command in commands)
            {
                cmdLevel.AddCmd(command.BuildCmd);
            }
        }

        /// <summary>
        /// Static, so one trace source serves every instance of the level.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource traceSource =
            new SeverityTraceSource("WelveZo.Diagnostics");

        private void OnReceivedInstruction(object sender, InstructionEventArgs e)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "JalveVik message handler got {0} instruction on {1} channel: {2}",
                e.Direction, e.ChannelType, e.Instruction);
        }

        /// <summary>
        /// Attaches the whole PRIRORA group as one sub-level of the given level.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(cmdLevel);
        }
    }

    internal abstract class OperationCommand : Command
    {
        protected OperationCommand()
            : base ()
        {
        }

        /// <summary>
        /// Returns null in two cases: silently when the operation-name argument is absent, and
        /// after printing a message when nothing matches. Matching is a case-sensitive substring
        /// test on type names, and the first hit in container order wins. For example, "Status"
        /// selects whichever operation whose type name contains it comes first.
        /// </summary>
        public Operation FindOperation(UserArgumentValues args)
        {
            string operationName;

            if (!args.GetValueForArgument(OperationNameArgumentName, out operationName))
            {
                return null;
            }

            Operation operation = OperationContainer.Instance.FirstOrDefault(o => o.GetType().Name.Contains(operationName));

            if (operation == null)
            {
                Console.WriteLine("Unknown operation: " + operationName);
                return null;
            }

            return operation;
        }
    }

    [Export(typeof(Command))]
    internal class ListOperationsCommand : Command
    {
        public ListOperationsCommand() : base ()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("OPerations", "Print supported JalveVik operations", PrintOperations);
            }
        }

        private void PrintOperations()
        {
            // Replace removes every occurrence of "Operation", so a type named GetStatusOperation
            // is listed as GetStatus.
            Console.WriteLine("JalveVik message operations:\n" + OperationContainer.Instance.Select(operation => operation.GetType().Name.Replace("Operation", string.Empty)).
                AsString(true, false, " "));
        }
    }

    [Export(typeof(Command))]
    internal class SendControlMessageCommand : OperationCommand
    {
        public SendControlMessageCommand() : base ()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("TXCon", "Send JalveVik control message(s).", Execute, MandatoryOperationNameArgument, MandatoryDeviceNameArgument);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            Operation operation = FindOperation(args);

            if (operation == null)
            {
                return;
            }

            // A null result means the operation has no test data, so nothing is composed or sent.
            Arguments arguments = TestOperationArguments.GetTestArgs(operation);

            if (arguments == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            // The boolean result is ignored; deviceName stays null if the argument was not
            // supplied.
            args.GetValueForArgument(DestinationDeviceNameArgumentName,
                out string deviceName);

            // The third argument is true here and false in the monitoring command; that flag is
            // the only difference in how the two commands compose payloads.
            MessagePayload[] messagePayloads = MessageComposer.Instance.
                ComposeMessagePayloads(operation, arguments, true);

            foreach (MessagePayload payload in messagePayloads)
            {
                // Each composed payload becomes its own request, sent in the order the composer
                // returned them.
                ConMonClient.RequestSendControlMessage(new TxMessageRequest(new TxMessage(deviceName,
                    Constants.JalveVikId, payload, "Diagnostics.SendControlMessageCommand")), false);
            }
        }
    }

    [Export(typeof(Command))]
    internal class SendMonitoringMessageCommand : OperationCommand
    {
        public SendMonitoringMessageCommand() : base ()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("TXMon", "Send JalveVik monitor message(s).", Execute, MandatoryOperationNameArgument, SwitchedDeviceNameArgument);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            Operation operation = FindOperation(args);

            if (operation == null)
            {
                return;
            }

            Arguments arguments = TestOperationArguments.GetTestArgs(operation);

            if (arguments == null)
            {
                Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
                return;
            }

            args.GetValueForArgument(DestinationDeviceNameArgumentName,
                out string deviceName);

            MessagePayload[] messagePayloads = MessageComposer.Instance.
                ComposeMessagePayloads(operation, arguments, false);

            // Without a device name the messages go out on the vendor broadcast channel with no
            // destination. With a name they are addressed to that device on the status channel.
            ChannelType channelType = deviceName == null ? ChannelType.VendorBroadcast : ChannelType.Status;
            
            foreach (MessagePayload payload in messagePayloads)
            {
                ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(deviceName == null
                    ? new TxMessage(Constants.JalveVikId, payload, "Diagnostics.SendMonitoringMessageCommand")
                    : new TxMessage(deviceName, Constants.JalveVikId, payload, "Diagnostics.SendMonitoringMessageCommand")), channelType,
                        false);
            }
        }
    }
}
