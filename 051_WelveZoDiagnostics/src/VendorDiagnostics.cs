/*
 * Gathers every exported Command into one "PRIRORA" command level and traces each instruction the
 * vendor message handler reports. MEF supplies the commands to the constructor, and AddToLevel
 * nests the finished level under a parent.
 */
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
    [Export(typeof (ICommand))]
    internal class VendorDiagnostics : ICommand
    {
        private readonly CmdLevel _level;
        private static readonly TraceSource Log = new SeverityTraceSource("WelveZo.Diagnostics");

        [ImportingConstructor]
        public VendorDiagnostics([ImportMany] IEnumerable<Command> commands)
        {
            // Each constructed instance subscribes once, so each instruction is logged once per
            // instance.
            MessageHandler.Instance.ReceivedInstruction += OnReceivedInstruction;
            _level = new CmdLevel("PRIRORA", "PRIRORA vendor ConMon commands");
            // BuildCmd is read once per command here, so a command whose getter throws, such as an
            // unchanged AbstractCommand subclass, makes construction fail.
            foreach (Command command in commands)
                _level.AddCmd(command.BuildCmd);
        }

        private void OnReceivedInstruction(object sender, InstructionEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "PRIRORA Vendor message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType,
                e.Instruction);
        }

        public void AddToLevel(CmdLevel level)
        {
            // The whole level is added as one child, so its commands sit under "PRIRORA" in the
            // parent.
            level.AddCmd(_level);
        }
    }
}
