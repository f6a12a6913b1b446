/*
 * Provides a console command named "METHods" that prints the method names collected by the
 * profiler's MethodCallProfiler, one per line. An optional "filter" argument narrows the list to
 * names containing the given text. The names are sorted only at output time, so the profiler's own
 * collection is never reordered.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class FormCollectionConditionSet
    {
        #region Readonly & Static Fields

        private const string FilterArgumentName = "filter";

        private readonly DispatcherProfiler profiler;

        #endregion Readonly & Static Fields

        #region Constructors

        public FormCollectionConditionSet(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("METHods", "Prints unique methods that have been called by dispatcher operations.", PrintMethods, new OptionalArgument(FormCollectionConditionSet.FilterArgumentName, "Only methods containing the provided string will be displayed."));
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void PrintMethods(UserArgumentValues args)
        {
            string filter;
            var methods = this.profiler.MethodCallProfiler.ViewDialog.AsEnumerable();
            // The filter is applied only when the argument was supplied; without it every
            // collected name is printed. Matching is by substring, so "Load" matches both
            // "LoadItems" and "Reload".
            if (args.GetValueForArgument(FormCollectionConditionSet.FilterArgumentName, out filter))
                methods = methods.Where(method => method.Contains(filter));
            // Sorting uses the default string comparer on the already filtered sequence.
            foreach (var method in methods.OrderBy(l => l))
                Console.WriteLine(method);
        }
        #endregion Command Handlers
    }
}
