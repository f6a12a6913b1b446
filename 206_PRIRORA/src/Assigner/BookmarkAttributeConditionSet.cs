/*
 * Builds filtered queries over assignable functions from command-line switches and shows the
 * results. A subclass sets Cmd with NavigateDomain as its argument list, calls ListPackage to
 * attach one filter for each switch given, and then calls AddAspect. AddAspect first tries a CSV
 * export of all queries combined. If that does not happen, it prints each query separately,
 * choosing the print style by whether that query has any filters.
 */
namespace PRIRORA.Assigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics;
    using PRIRORA.Diagnostics.Csv;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal abstract class BookmarkAttributeConditionSet {
        /// <summary>
        /// These are optional switches shared by the subclasses. Their long names match the lookup
        /// keys declared below, and the two must be kept in step.
        /// </summary>
        protected static readonly Argument
            nameArgument = new SwitchValueArgument('n', "name", "Function name enclosed in quotes."),
            regularityArgument = new SwitchValueArgument('a', "regularity", "Function AssignerRegularity."),
            regularArgument = new SwitchValueArgument('r', "regular", "Function regular."), indexArgument = new SwitchValueArgument('i', "index", "Function index.");

        /// <summary>
        /// A new array is built on each access, so a caller can extend it freely. The CSV file path
        /// switch comes last.
        /// </summary>
        protected static Argument[] NavigateDomain => new Argument[] {
            nameArgument,
            regularityArgument,
            regularArgument,
            indexArgument,
            CsvExtensions.FilePathArgument
        };

        private const string nameKey = "name",
            regularityKey = "regularity",
            regularKey = "regular",
            indexKey = "index";
        private Cmd cmd;

        protected BookmarkAttributeConditionSet() {
        }

        public Cmd Cmd {
            get => cmd;
            protected set => cmd = value;
        }

        /// <summary>Adds the filters requested by the optional switches to the query.</summary>
        protected virtual Query<AssignableFunction> ListPackage(UserArgumentValues args, Query<AssignableFunction> query) {
            // A new holder is made on each call. Each matching switch fills a field through out,
            // and the filter method reads that field only when the query runs.
            FunctionFilters filters = new FunctionFilters();

            if (args.GetValueForArgument(nameKey, out filters.name)) {
                query.AddFilter(filters.ByName);
            }

            if (args.GetEnumValueForArgument(regularityKey, out filters.regularity)) {
                query.AddFilter(filters.ByRegularity);
            }

            if (args.GetInt32ValueForArgument(regularKey, out filters.regular)) {
                query.AddFilter(filters.ByRegular);
            }

            if (args.GetInt32ValueForArgument(indexKey, out filters.index)) {
                query.AddFilter(filters.ByIndex);
            }

            return query;
        }

        /// <summary>
        /// Runs all queries and passes the results to <see cref="CsvExtensions.TryExportToCsvFile{AssignableFunction}"/>,
        /// or prints them with <see cref="BatchBuildPackage"/> (filtered queries) or <see cref="AttachResource"/>
        /// if no CSV file was requested.
        /// </summary>
        public void AddAspect(UserArgumentValues args, params Query<AssignableFunction>[] queries) {
            // This concatenated, deferred sequence is used only for the CSV attempt.
            IEnumerable<AssignableFunction> run = from query in queries
                                             from result in query.Run()
                                         select result;

            // we only iterate and put anything we find to console if flat output such as CSV was not requested
            if (!run.TryExportToCsvFile(args)) {
                // When no CSV was written, each query is run again on its own, so on this path
                // every query's Run executes twice. A query with at least one filter prints in the
                // detailed Show form, and an unfiltered one in the compact form.
                foreach (Query<AssignableFunction> query in queries) {
                    Action<AssignableFunction> print = query.NumFilters > 0 ? new Action<AssignableFunction>(BatchBuildPackage) : AttachResource;
                    ResultOutput.PrintInBlocks(query.Run(), print);
                }
            }
        }

        /// <summary>
        /// This is the detailed form for filtered results: Show is called with a two-space indent,
        /// followed by a blank line that separates matches.
        /// </summary>
        protected static void BatchBuildPackage(AssignableFunction function) {
            function.Show("  ");
            Console.WriteLine(); // empty line on matches
        }

        /// <summary>
        /// This is the compact form for unfiltered listings: the function's own text, then the
        /// result of DeleteRegistry given a four-space string.
        /// </summary>
        protected static void AttachResource(AssignableFunction function) {
            Console.WriteLine("{0}", function);
            Console.WriteLine("{0}", function.DeleteRegistry("    "));
        }

        private sealed class FunctionFilters {
            public string name;
            public AssignerRegularity regularity;
            public int regular;
            public int index;

            public IEnumerable<AssignableFunction> ByName(IEnumerable<AssignableFunction> functions) => functions.Where(NameMatches);

            public IEnumerable<AssignableFunction> ByRegularity(IEnumerable<AssignableFunction> functions) => functions.Where(RegularityMatches);

            public IEnumerable<AssignableFunction> ByRegular(IEnumerable<AssignableFunction> functions) => functions.Where(RegularMatches);

            public IEnumerable<AssignableFunction> ByIndex(IEnumerable<AssignableFunction> functions) => functions.Where(IndexMatches);

            /// <summary>
            /// Name uses a case-sensitive ordinal substring test, and the others use exact
            /// equality. For example, regular 2 and index 0 together keep only functions whose
            /// Regular is 2 and whose Index is 0.
            /// </summary>
            private bool NameMatches(AssignableFunction function) => function.Id.Name.Contains(name);
            private bool RegularityMatches(AssignableFunction function) => function.Id.Regularity == regularity;
            private bool RegularMatches(AssignableFunction function) => function.Id.Regular == regular;
            private bool IndexMatches(AssignableFunction function) => function.Id.Index == index;
        }
    }
}
