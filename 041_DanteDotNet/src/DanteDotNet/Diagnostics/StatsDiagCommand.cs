namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;

    /// <summary>
    /// The stats diag command.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class StatsDiagCommand : Command
    {
        /// <summary>
        /// The summary printer.
        /// </summary>
        private readonly SummaryPrinter summaryPrinter;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatsDiagCommand"/> class.
        /// </summary>
        /// <param name="summaryPrinter">
        /// The summary printer.
        /// </param>
        [ImportingConstructor]
        private StatsDiagCommand(SummaryPrinter summaryPrinter)
        {
            // The printer comes from composition; this command only forwards to it.
            this.summaryPrinter = summaryPrinter;
        }

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on every read of this property; the name and help text shown
                // here are what the console lists.
                return new Cmd("Summary", "Information about browsing activity.", this.PrintStats);
            }
        }

        /// <summary>
        /// The print stats.
        /// </summary>
        private void PrintStats()
        {
            // All formatting and output belong to the printer; this command adds nothing of its
            // own.
            this.summaryPrinter.PrintSummaryToConsole();
        }
    }
}
