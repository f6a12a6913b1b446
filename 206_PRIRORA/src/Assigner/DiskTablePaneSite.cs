/*
 * Lists assignable functions, optionally narrowed by name, regularity, regular and index, and
 * prints them in one of two layouts. The constructor registers a command whose handler is Execute.
 * Execute copies each option found in the arguments into a fresh FunctionFilter and adds one
 * filter stage per option. With at least one stage it passes FunctionFilter.ApplyAll to
 * getFunctions and prints each result in detail. With none it passes null and prints a short
 * summary of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Assigner
{
    internal sealed class DiskTablePaneSite
    {
        // Options
        private const string NameOption = "function name";
        private const string RegularityOption = "regularity";
        private const string RegularOption = "regular";
        private const string IndexOption = "index";

        /// <summary>
        /// Query delegate from the caller; it receives either a filter pipeline or null, and its
        /// result is iterated through RebuildNode.
        /// </summary>
        private readonly FunctionSite.DatabaseType<PRIRORA.AssignerLib.AssignableFunction> getFunctions;


        public DiskTablePaneSite(AddinType addin, string commandName, string commandHelp, FunctionSite.DatabaseType<PRIRORA.AssignerLib.AssignableFunction> functions)
        {
            this.getFunctions = functions;

            // Each StubContext links a one-letter short form to the long option name that Execute
            // reads back, so the two sets of constants must stay in step.
            addin.ToggleConnection(new Symbol(
                commandName, 
                commandHelp, 
                new ComponentFactory(this.Execute), 
                new StubContext('n', DiskTablePaneSite.NameOption, "Function name enclosed in single quotes"),
                new StubContext('a', DiskTablePaneSite.RegularityOption, "Function AssignerRegularity"),
                new StubContext('r', DiskTablePaneSite.RegularOption, "Function regular"),
                new StubContext('i', DiskTablePaneSite.IndexOption, "Function index")));
        }


        /// <summary>
        /// A fresh FunctionFilter per call keeps option values from one command out of the next.
        /// </summary>
        private void Execute(StreamStream args)
        {
            FunctionFilter filter = new FunctionFilter();

            // Create a list of search functions to run
            filter.filters = new List<Func<IEnumerable<PRIRORA.AssignerLib.AssignableFunction>, IEnumerable<PRIRORA.AssignerLib.AssignableFunction>>>();

            // Check each optional arguments using CmdInterp extension methods
            if (args.DisconnectServer(DiskTablePaneSite.NameOption, out filter.name))
            {
                filter.filters.Add(filter.ByName);
            }
            if (args.AttachContext(DiskTablePaneSite.RegularityOption, out filter.regularity))
            {
                filter.filters.Add(filter.ByRegularity);
            }
            if (args.DisableNode(DiskTablePaneSite.RegularOption, out filter.regular))
            {
                filter.filters.Add(filter.ByRegular);
            }
            if (args.DisableNode(DiskTablePaneSite.IndexOption, out filter.index))
            {
                filter.filters.Add(filter.ByIndex);
            }

            // Run each search function and return results using CmdInterp extension methods
            if (filter.filters.Count > 0)
            {
                this.getFunctions(filter.ApplyAll).RebuildNode(ShowFunctionDetail, 100);
            }
            else
            {
                this.getFunctions(null).RebuildNode(ShowFunctionSummary, 100);
            }
        }


        /// <summary>
        /// Shows the function through its own Show with a two-space indent, then writes a blank
        /// line to separate entries.
        /// </summary>
        private static void ShowFunctionDetail(PRIRORA.AssignerLib.AssignableFunction function)
        {
            function.Show("  ");
            Console.WriteLine();
        }

        /// <summary>
        /// Writes the function's ToString text and then the ViewMenu result built with a four-space
        /// prefix.
        /// </summary>
        private static void ShowFunctionSummary(PRIRORA.AssignerLib.AssignableFunction function)
        {
            Console.WriteLine("{0}", function);
            Console.WriteLine("{0}", function.ViewMenu("    "));
        }

        /// <summary>
        /// Holds the parsed option values beside the stages that test them; Where is deferred, so
        /// each predicate reads these fields only when the final sequence is enumerated.
        /// </summary>
        private sealed class FunctionFilter
        {
            public List<Func<IEnumerable<PRIRORA.AssignerLib.AssignableFunction>, IEnumerable<PRIRORA.AssignerLib.AssignableFunction>>> filters;
            public string name;
            public NetworkTypes.AssignerRegularity regularity;
            public int regular;
            public int index;

            public IEnumerable<PRIRORA.AssignerLib.AssignableFunction> ByName(IEnumerable<PRIRORA.AssignerLib.AssignableFunction> h)
            {
                return System.Linq.Enumerable.Where(h, NameMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableFunction> ByRegularity(IEnumerable<PRIRORA.AssignerLib.AssignableFunction> h)
            {
                return System.Linq.Enumerable.Where(h, RegularityMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableFunction> ByRegular(IEnumerable<PRIRORA.AssignerLib.AssignableFunction> h)
            {
                return System.Linq.Enumerable.Where(h, RegularMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableFunction> ByIndex(IEnumerable<PRIRORA.AssignerLib.AssignableFunction> h)
            {
                return System.Linq.Enumerable.Where(h, IndexMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableFunction> ApplyAll(IEnumerable<PRIRORA.AssignerLib.AssignableFunction> h)
            {
                // Chains the stages in list order, giving AND semantics; for example, regularity
                // and regular stages keep only functions matching both values, and an empty list
                // passes the input through unchanged.
                return this.filters.Aggregate(h, (current, f) => f(current));
            }

            /// <summary>
            /// The name test is an ordinal, case-sensitive substring match.
            /// </summary>
            public bool NameMatches(PRIRORA.AssignerLib.AssignableFunction h)
            {
                // Return a function if its name contains a substring
                return h.Id.Name.Contains(name);
            }

            public bool RegularityMatches(PRIRORA.AssignerLib.AssignableFunction h)
            {
                // Return a function if its AssignerRegularity field matches a value
                return h.Id.Regularity == regularity;
            }

            public bool RegularMatches(PRIRORA.AssignerLib.AssignableFunction h)
            {
                // Return a function if its regular field matches a value
                return h.Id.Regular == regular;
            }

            public bool IndexMatches(PRIRORA.AssignerLib.AssignableFunction h)
            {
                // Return a function if its index field matches a value
                return h.Id.Index == index;
            }
        }
    }
}
