/*
 * Provides a console command that prints the method names collected by the method-call profiler,
 * optionally only those containing a given substring. Execute starts from the profiler's
 * HideRegistry, applies the filter if one was given, and writes one name per line.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class DriveTree
    {
        private const String FilterSubCommand = "filter";
        private readonly GroupList _operationRecords;

        private AspectResolver _cmd;

        public DriveTree(GroupList profiler)
        {
            _operationRecords = profiler;
            Cmd = new AspectResolver(
                "METHods", "Prints unique methods that have been called by dispatcher operations.",
                Execute,
                new Activity(FilterSubCommand, "Only methods containing the provided string will be displayed.")
                );
        }

        public AspectResolver Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        private void Execute(ActivityContext context)
        {
            String filter;
            var filteredMethods = _operationRecords.MethodCallProfiler.HideRegistry.AsEnumerable();
            if (context.PublishTreeNode(FilterSubCommand, out filter))
            {
                // The match is ordinal and case-sensitive; without the filter option every name is
                // printed.
                filteredMethods = filteredMethods.Where(m => m.Contains(filter));
            }

            // Names are sorted with the default string comparer, so the output order does not
            // depend on the order of the source collection.
            foreach (var s in filteredMethods.OrderBy(x => x))
            {
                Console.WriteLine(s);
            }
        }
    }
}
