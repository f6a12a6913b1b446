/*
 * Exposes a "METHods" console command that prints the method names held in the profiler's
 * MethodCallProfiler.ListStream. An optional filter argument narrows the names to those containing
 * a given substring. The names are then sorted and written one per line. Nothing is cached: each
 * call reads ListStream again.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// 'Methods' command.
    /// </summary>
    internal sealed class DatabaseFactoryMethodTree
    {
        public Cmd Cmd
        {
            get
            {
                return cmd;
            }

            private set
            {
                cmd = value;
            }
        }

        private const string FilterArgument = "filter";                  // Optional argument.

        private readonly DispatcherProfiler profiler;       // A wrapper object that wraps the DispatcherProfile.
        private Cmd cmd;

        /// <summary>
        /// Initialize a new instance of DatabaseFactoryMethodTree class.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler the command reports on.</param>
        public DatabaseFactoryMethodTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                PrintMethods,
                new OptionalArgument(
                    DatabaseFactoryMethodTree.FilterArgument,
                    "Only methods containing the provided string will be displayed."));
        }

        private void PrintMethods(UserArgumentValues args)
        {
            string filter;

            // AsEnumerable only types the sequence. The Where and OrderBy below are deferred, so
            // ListStream is enumerated only when the foreach starts.
            IEnumerable<string> methods = profiler.MethodCallProfiler.ListStream.AsEnumerable();

            // Without the argument every name is printed. string.Contains is ordinal and
            // case-sensitive, so the filter "Get" matches "GetValue" but not "getValue".
            if (args.GetValueForArgument(DatabaseFactoryMethodTree.FilterArgument, out filter))
            {
                methods = methods.Where<string>(method => method.Contains(filter));
            }

            // Sorting uses the name itself as the key with the default string comparer. OrderBy
            // does not remove duplicates, so a repeated name in ListStream prints repeatedly.
            foreach (string method in methods.OrderBy<string, string>(name => name))
            {
                Console.WriteLine(method);
            }
        }
    }
}
