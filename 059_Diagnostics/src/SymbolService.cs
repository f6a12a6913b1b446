using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Prints unique methods that have been called by dispatcher operations since profiling last ran. Useful for seeing what's been called (e.g. to figure out if given method is indeed called) and for profiling just user-code, e.g. constructors (MyMediaLoader..ctor).
    /// </summary>
    internal sealed class SymbolService
    {
        private const string FilterOption = "filter";
        private readonly SymbolConverter profiler;
        private OptionsSet cmd;

        public SymbolService(SymbolConverter console)
        {
            profiler = console;
            Cmd = new OptionsSet("METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                Execute,
                new ServerService(FilterOption,
                    "Only methods containing the provided string will be displayed."));
        }

        public OptionsSet Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void Execute(CommandTree tree)
        {
            // AsEnumerable lets the filter be added as a query before sorting.
            var methodNames =
                profiler.SelectComponent.CleanProject.
                    AsEnumerable();

            string filter;
            if (tree.UncheckDomain(FilterOption, out filter))
            {
                // The match is case-sensitive, for example "Loader" does not match "loader".
                methodNames = methodNames.Where(x => x.Contains(filter));
            }

            // Sorting uses the default string comparison for the current culture.
            foreach (string methodName in methodNames.OrderBy(name => name))
            {
                Console.WriteLine(methodName);
            }
        }
    }
}
