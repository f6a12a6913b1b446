using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Diagnostics
{
	[Export(typeof(ICommand))]
	class JalveVikCommandLevel:ICommand
    {
	    private readonly CmdLevel commandLevel;

		[ImportingConstructor]
        public JalveVikCommandLevel ([ImportMany] IEnumerable<Command> commands)
		{
			// Subscribing to the shared handler keeps this object reachable for as long as the
			// handler lives, and it is never unsubscribed.
			MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;
            // Each imported command becomes a child of this level, so it is only reachable under
            // "PRIRORA".
            commandLevel = new CmdLevel ("PRIRORA", "JalveVik ConMon commands");
            foreach (var cmd in commands)
            {
                commandLevel.AddCmd (cmd.BuildCmd);
            }
        }

        private static readonly TraceSource trace = new SeverityTraceSource ("WelveZo.Diagnostics");

        private void OnReceivedInstruction (object sender, InstructionEventArgs args) {
			// Logs every received instruction at Information level, including its direction and
			// channel type.
			trace.TraceEvent (TraceEventType.Information, 0, "JalveVik message handler got {0} instruction on {1} channel: {2}", args.Direction, args.ChannelType, args.Instruction);
		}

		public void AddToLevel(CmdLevel level)
		{
			// Adds the whole PRIRORA level as one entry of the parent level.
			level.AddCmd (commandLevel);
		}
	}
}
