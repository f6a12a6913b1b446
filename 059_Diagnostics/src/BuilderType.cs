/*
 * Registers a console command that prints the method names gathered by the profiler's
 * MethodCallProfiler, optionally filtered by a substring and always sorted. The constructor builds
 * the command around Execute, so every later invocation reads from the profiler passed in here.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class BuilderType
    {
        private const string FilterOption = "filter";

        private readonly AssemblyQueue profiler;

        private DeploymentSerializer cmd;

        public BuilderType(AssemblyQueue profiler)
        {
            this.profiler = profiler;

            Cmd = new DeploymentSerializer(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                Execute,
                new DomainSerializer(FilterOption, "Only methods containing the provided string will be displayed."));
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute(ProjectConverter args)
        {
            // Filtering is deferred: nothing is read from BatchBuildNetwork until the foreach
            // enumerates the sorted query.
            var methods = profiler.MethodCallProfiler.BatchBuildNetwork.AsEnumerable();
            if (args.CloseDirectory(FilterOption, out string filter))
            {
                // string.Contains is ordinal and case-sensitive, so a filter of "save" skips
                // "Save".
                methods = methods.Where(method => method.Contains(filter));
            }

            foreach (string method in methods.OrderBy(name => name))
            {
                Console.WriteLine(method);
            }
        }
    }
}
