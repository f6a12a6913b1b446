using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// MEF creates this once and passes in every exported Command, so a new sub-command only needs
    /// its own Export attribute to appear under the PRIRORA level.
    /// </summary>
    [Export(typeof(ICommand))]
    class JalveVikCommand : ICommand
    {
        // trace source
        private static readonly TraceSource sTraceSource = new SeverityTraceSource("WelveZo.Diagnostics");
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commands">Sub-commands.</param>
        [ImportingConstructor]
        public JalveVikCommand([ImportMany] IEnumerable<Command> commands)
        {
            // Subscribe to instructions from PRIRORA Vendor
            MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;

            // build the command
            m_Command = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");

            // add each sub-command
            foreach(Command sub in commands)
            {
                // Each sub-command contributes its Cmd through BuildCmd, which builds a fresh
                // object on every read; the level keeps the one built here.
                m_Command.AddCmd(sub.BuildCmd);
            }
        }
        
        /// <summary>
        /// Handle instruction from PRIRORA Vendor
        /// </summary>
        /// <param name="sender">Message sender.</param>
        /// <param name="e">Instruction.</param>
        private void OnReceivedInstruction(object sender, InstructionEventArgs e)
        {
            // Only logs the instruction; nothing here replies to or acts on it, and the handler
            // stays subscribed on the shared MessageHandler for the life of the process.
            sTraceSource.TraceEvent(TraceEventType.Information, 
                0, 
                "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}",
                e.Direction, 
                e.ChannelType, 
                e.Instruction);
        }

		/// <summary>
		/// Add command.
		/// </summary>
		/// <param name="level">command level.</param>
		public void AddToLevel(CmdLevel level)
		{
			// Hangs the whole PRIRORA level, with all imported sub-commands, under the given
			// parent level.
			level.AddCmd(m_Command);
		}

        // our command
        private readonly CmdLevel m_Command;
    }
}
