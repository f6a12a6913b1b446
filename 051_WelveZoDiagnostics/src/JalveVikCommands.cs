using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// Exported as ICommand so the host can add the PRIRORA level; every exported Command is
    /// gathered into it through ImportMany.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class JalveVikCommands : ICommand
    {
        private readonly CmdLevel commandLevel;
        private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Diagnostics");

        [ImportingConstructor]
        public JalveVikCommands([ImportMany] IEnumerable<Command> commands)
        {
            // Subscribed in the constructor, so tracing starts as soon as composition creates this
            // object; it is never unsubscribed here.
            MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;

            commandLevel = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");

            // Each command's BuildCmd is read once here, so an imported UnsupportedCommand would
            // make construction throw.
            foreach (Command d in commands)
            {
                commandLevel.AddCmd(d.BuildCmd);
            }
        }

        /// <summary>
        /// Logs every instruction the handler reports, in either direction, at Information level.
        /// </summary>
        private void OnReceivedInstruction(object sender, InstructionEventArgs args)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", args.Direction, args.ChannelType, args.Instruction);
        }

        /// <summary>
        /// Nests the whole PRIRORA level as one child command of the given level.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }
    }
}
