/*
 * Implements the Summary browsing command, which takes no arguments and forwards to the
 * SummaryPrinter supplied through the importing constructor.
 */
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
	[Export(typeof(Browsing.Command))]
	internal sealed class SummaryCommand : Browsing.Command
	{
		private readonly SummaryPrinter summaryPrinter;

		/// <summary>
		/// Composition supplies the printer here with no creation policy required, unlike the
		/// browser import in RediscoverCommand.
		/// </summary>
		[ImportingConstructor]
		private SummaryCommand(SummaryPrinter summaryPrinter)
		{
			this.summaryPrinter = summaryPrinter;
		}

		public override TeltanexScope Cmd
		{
			get
			{
				return new TeltanexScope("Summary",
					"Information about browsing activity.",
					Execute);
			}
		}

		private void Execute()
		{
			summaryPrinter.PrintSummaryToConsole();
		}
	}
}
