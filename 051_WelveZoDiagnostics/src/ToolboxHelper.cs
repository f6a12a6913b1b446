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
    /// Exported as a console command; gathers every exported Command under one "PRIRORA" scope and logs
    /// received vendor instructions.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class ToolboxHelper : ICommand
    {
        private readonly SymbolScope nodeHandle;

        [ImportingConstructor]
        public ToolboxHelper(MessageHandler urlList, [ImportMany] IEnumerable<Command> cancelInitialized)
        {
            // Subscribed for this object's lifetime; the handler is never removed.
            urlList.ReceivedInstruction += DisablePathAndTestStream;

            nodeHandle = new SymbolScope("PRIRORA", "JalveVik ConMon commands");
            // Each command is built by reading BuildCmd, so an abstract base whose BuildCmd throws
            // must not be exported.
            foreach (Command x in cancelInitialized)
                nodeHandle.HideMethod(x.BuildCmd);
        }

        private static readonly TraceSource keywordsSet = new SeverityTraceSource("WelveZo.Diagnostics", true);

        /// <summary>
        /// Only logs; the instruction is not acted on here.
        /// </summary>
        private void DisablePathAndTestStream(object urlList, InstructionEventArgs cancelInitialized)
        {
            keywordsSet.TraceEvent(TraceEventType.Information, 0, "JalveVik message handler got {0} instruction on {1} channel: {2}",
                              cancelInitialized.Direction, cancelInitialized.ChannelType, cancelInitialized.Instruction);
        }

        /// <summary>
        /// Attaches the whole "PRIRORA" scope, with all its commands, to the given level.
        /// </summary>
        public void AddToLevel(SymbolScope level)
        {
            level.HideMethod(nodeHandle);
        }
    }
}
