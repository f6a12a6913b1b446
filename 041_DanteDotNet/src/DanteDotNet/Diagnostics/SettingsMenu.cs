/*
 * Adds two commands that take no arguments. REDISCover asks the browser to run discovery again and
 * reports whether the request succeeded, and Summary prints browsing activity through an injected
 * SummaryPrinter. Both receive their dependencies through private MEF importing constructors.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RediscoverCommand : Command
    {
        private readonly IProvidesBrowser browserProvider;

        /// <summary>
        /// CreationPolicy.Shared requires MEF to supply the single shared IProvidesBrowser instance
        /// rather than a new one for this command.
        /// </summary>
        [ImportingConstructor]
        private RediscoverCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)] IProvidesBrowser provider)
        {
            browserProvider = provider;
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    name: "REDISCover",
                    desc: "Prompts discovery of devices that may have been missed.",
                    handler: Rediscover);
            }
        }

        private void Rediscover()
        {
            // When Rediscover returns false, a failure line is printed; true only leads to the
            // "requested" message.
            if (!browserProvider.Browser.Rediscover())
                Console.WriteLine("Rediscovery failed.");
            else
                Console.WriteLine("Rediscovery requested.");
        }
    }

    [Export(typeof(Command))]
    internal sealed class SummaryCommand : Command
    {
        private readonly SummaryPrinter summaryPrinter;

        [ImportingConstructor]
        private SummaryCommand(SummaryPrinter printer)
        {
            summaryPrinter = printer;
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    name: "Summary",
                    desc: "Information about browsing activity.",
                    handler: PrintSummary);
            }
        }

        private void PrintSummary()
        {
            // All printing is done by SummaryPrinter; this command holds no state beyond the
            // injected printer.
            summaryPrinter.PrintSummaryToConsole();
        }
    }
}
