/*
 * Gathers every MEF-exported Command into one "PRIRORA" command level and exposes it as a single
 * ICommand that adds that level to a caller's menu. Construction also subscribes to
 * MessageHandler.Instance.ReceivedInstruction so that each received instruction is traced.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;

    [Export(typeof(ICommand))]
    internal class VectorCollectionMethodTree : ICommand
    {
        /// <summary>
        /// Built once in the constructor and holds the BuildCmd result of each imported command.
        /// AddToLevel hands out this same instance every time.
        /// </summary>
        private readonly CmdLevel sessionCollection;
        /// <summary>
        /// Shared by all instances; events go out under the "WelveZo.Diagnostics"
        /// source name.
        /// </summary>
        private static readonly TraceSource variablePositionAndchildWrapper = new SeverityTraceSource("WelveZo.Diagnostics");

        [ImportingConstructor]
        public VectorCollectionMethodTree([ImportMany] IEnumerable<Command> outputCollection)
        {
            // Subscribing in the constructor means tracing starts as soon as MEF creates this
            // object, before AddToLevel is ever called.
            MessageHandler.Instance.ReceivedInstruction += this.CloneStream;
            this.sessionCollection = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
            foreach (var command in outputCollection)
            {
                // BuildCmd is read once per command here, so each menu entry is fixed at
                // composition time, and a BuildCmd that throws makes this constructor fail.
                this.sessionCollection.AddCmd(command.BuildCmd);
            }
        }

        /// <summary>
        /// Traced at Information level with event id 0, recording the instruction's direction, its
        /// channel type and the instruction itself.
        /// </summary>
        private void CloneStream(object outputCollection, InstructionEventArgs childWrapper) => variablePositionAndchildWrapper.TraceEvent(TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", childWrapper.Direction, childWrapper.ChannelType, childWrapper.Instruction);

        /// <summary>
        /// Adds the whole PRIRORA group as one submenu, not the individual commands.
        /// </summary>
        public void AddToLevel(CmdLevel level) => level.AddCmd(this.sessionCollection);
    }
}
