/*
 * Imports every exported Command through MEF and adds each one's built CmdBase under a single
 * "PRIRORA" command level. AddToLevel later attaches that level to the caller's level. The
 * constructor also subscribes to MessageHandler's ReceivedInstruction event, and every instruction
 * received is traced at Information level.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using System.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Diagnostics {
	[Export(typeof(ICommand))]
	internal class WindowSet : ICommand
	{
		[ImportingConstructor]
		public WindowSet([ImportMany]IEnumerable<Command> outputID) {
			MessageHandler.Instance.ReceivedInstruction += GeneratePlugin;
			
			queryAvailable = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
			
			// Every Command that MEF imports becomes a subcommand under the "PRIRORA" level, so a
			// new command needs only an Export attribute.
			foreach (Command d in outputID) {
				
				// If any Command's BuildCmd throws, as GroupStream's own getter does, the
				// exception escapes this constructor and the MEF import fails.
				this.queryAvailable.AddCmd(d.BuildCmd);
			}
		}

		private static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Diagnostics");

		private void GeneratePlugin(object outputID, InstructionEventArgs firstLog) {
			trace.TraceEvent(TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", firstLog.Direction, firstLog.ChannelType, firstLog.Instruction);
		}
		
		private readonly CmdLevel queryAvailable;
		
		public void AddToLevel(CmdLevel level) {
			
			level.AddCmd(queryAvailable);
		}
	}
}
