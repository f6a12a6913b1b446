using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Diagnostics
{

	/// <summary>
	/// PRIRORA vendor commands set factory.
	/// </summary>
	[Export(typeof(ICommand))]
	internal class VendorCommandSet : ICommand
	{

		private readonly CmdLevel commandLevel;

		/// <summary>
		/// MEF injects to instance constructor a collection of all commands
		/// that should present in command set.
		/// </summary>
		/// <param name="messageHandler">Message handler.</param>
		/// <param name="commands">Command collection.</param>
		[ImportingConstructor]
		public VendorCommandSet(MessageHandler messageHandler, [ImportMany] IEnumerable<Command> commands)
		{
			// Subscribing here ties the handler's lifetime to this set; every received instruction
			// is logged, and nothing unsubscribes.
			messageHandler.ReceivedInstruction += OnReceivedInstruction;
			commandLevel = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
			foreach (var command in commands) {
				// Each imported command's BuildCmd is read only once, so a subclass that throws
				// there stops the whole set from composing.
				commandLevel.AddCmd(command.BuildCmd);
			}
		}

		private static readonly TraceSource Trace = new SeverityTraceSource("WelveZo.Diagnostics");

		private void OnReceivedInstruction(object sender, InstructionEventArgs e)
		{
			Trace.TraceEvent(TraceEventType.Information, 0, "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType, e.Instruction);
		}

		/// <inheritdoc />
		public void AddToLevel(CmdLevel level)
		{
			// The vendor level is added as one nested entry, not as separate commands.
			level.AddCmd(commandLevel);
		}

	}
}
