namespace PRIRORA.WelveZo.Diagnostics
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.Severity;

    /// <summary> Device centric CmdInterp command provider. </summary>
    [Export(typeof(ICommand))]
    internal class ToolbarProvider : ICommand
    {
        /// <summary>
        /// Shared by every instance; all traced instructions go to one source named from the
        /// namespace parts, "WelveZo.Diagnostics".
        /// </summary>
        private static readonly System.Diagnostics.TraceSource traceSource = new SeverityTraceSource( nameof(WelveZo) + "." + nameof(Diagnostics), true );

        /// <summary> Levels for all help. </summary>
        private readonly CmdLevel commandLevel;

        /// <summary> Constructor credited with installing these commands. </summary>
        /// <param name="messageHandler"> An MEF-provided JalveVik message handler instance. </param>
        /// <param name="commands"> MEF-provides the configuration command instances. </param>
        [ImportingConstructor]
        public ToolbarProvider( MessageHandler messageHandler, [ImportMany]IEnumerable<Command> commands )
        {
            // The subscription is never removed, so the handler keeps this provider alive and
            // tracing for as long as it lives.
            messageHandler.ReceivedInstruction += OnReceivedInstruction; // testing only

            // All imported commands are grouped under one "PRIRORA" level so the toolbar receives a
            // single entry rather than one per command.
            this.commandLevel = new CmdLevel("PRIRORA", "JalveVik ConMon commands");
            // An empty import still yields the level, just with no commands in it.
            foreach ( Command command in commands )
            {
                // A command whose BuildCmd throws, as the SymbolDictionary base does, aborts
                // composition of the whole provider.
                this.commandLevel.AddCmd(command.BuildCmd);
            }
        }

        /// <summary> Testing: traces each instruction handled by the message handler. </summary>
        /// <remarks>
        /// This method would likely be different to boost the Rx of the Dante Dot Net Diagnostic instance (future feature).
        /// Exists for development testing only.
        /// </remarks>
        private void OnReceivedInstruction( object sender, InstructionEventArgs e ) =>
            traceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "JalveVik message handler got {0} instruction on {1} channel: {2}", e.Direction, e.ChannelType, e.Instruction );

        /// <summary> Publish all supported commands to MEF. </summary>
        /// <param name="level"> The MEF-provided command reference. </param>
        public void AddToLevel( CmdLevel level ) => level.AddCmd(this.commandLevel);
    }
}
