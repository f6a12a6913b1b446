/*
 * Builds filtered queries over assignable controls from command-line switches and shows their
 * results. A subclass sets Cmd in its constructor, passing DetachWindow among its arguments. When
 * the command runs, it creates a Query and calls IncreaseConnection to attach one filter for each
 * switch present. It then hands the queries to DisableClient, which either exports them to CSV or
 * prints them.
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

    internal abstract class AddinTypeConditionSet {
        /// <summary>
        /// These are optional switches shared by the subclasses. Their long names match the lookup
        /// keys declared below, and the two must be kept in step.
        /// </summary>
        protected static readonly Argument
            nameArgument = new SwitchValueArgument('n', "name", "Control name enclosed in quotes."),
            regularityArgument = new SwitchValueArgument('a', "regularity", "Control AssignerRegularity."),
            regularArgument = new SwitchValueArgument('r', "regular", "Control regular."),
            indexArgument = new SwitchValueArgument('i', "index", "Control index.");

        /// <summary>
        /// A new array is built on each access, so a caller can extend or reorder it without
        /// affecting other commands. The CSV file path switch comes last.
        /// </summary>
        protected static Argument[] DetachWindow => new Argument[] {
            nameArgument,
            regularityArgument,
            regularArgument,
            indexArgument,
            CsvExtensions.FilePathArgument
        };

        private const string
            nameKey = "name",
            regularityKey = "regularity",
            regularKey = "regular",
            indexKey = "index";
        private Cmd cmd;

        protected AddinTypeConditionSet() {
        }

        public Cmd Cmd {
            get => cmd;
            protected set => cmd = value;
        }

        /// <summary>Adds the filters requested by the optional switches to the query.</summary>
        protected virtual Query<AssignableControl> IncreaseConnection(UserArgumentValues args, Query<AssignableControl> query) {
            // A new holder is made on each call. Each matching switch writes its parsed value into
            // a field through out, and the filter method added to the query reads that field
            // later, when the query runs.
            ControlFilters filters = new ControlFilters();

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
        /// Runs all queries and passes the results to <see cref="CsvExtensions.TryExportToCsvFile{AssignableControl}"/>,
        /// or prints them with <see cref="ListPackage"/> if no CSV file was requested.
        /// </summary>
        public void DisableClient(UserArgumentValues args, params Query<AssignableControl>[] queries) {
            // This is deferred: nothing runs until the CSV export or ToArray enumerates it.
            // Results from all queries are concatenated in query order.
            IEnumerable<AssignableControl> run = from query in queries
                                            from result in query.Run()
                                        select result;

            // When TryExportToCsvFile returns false, the sequence is materialised once and printed
            // in blocks, with each control passed to ListPackage.
            if (!run.TryExportToCsvFile(args)) {
                // we only iterate and put anything we find to console if flat output such as CSV was not requested
                ResultOutput.PrintInBlocks(run.ToArray(), ListPackage);
            }
        }

        /// <summary>
        /// Prints the control's own text on one line and the result of FreeMenuItem on the next.
        /// </summary>
        protected static void ListPackage(AssignableControl control) {
            Console.WriteLine("{0}", control);
            Console.WriteLine("{0}", control.FreeMenuItem());
        }

        private sealed class ControlFilters {
            public string name;
            public AssignerRegularity regularity;
            public int regular;
            public int index;

            public IEnumerable<AssignableControl> ByName(IEnumerable<AssignableControl> controls) => controls.Where(NameMatches);

            public IEnumerable<AssignableControl> ByRegularity(IEnumerable<AssignableControl> controls) => controls.Where(RegularityMatches);

            public IEnumerable<AssignableControl> ByRegular(IEnumerable<AssignableControl> controls) => controls.Where(RegularMatches);

            public IEnumerable<AssignableControl> ByIndex(IEnumerable<AssignableControl> controls) => controls.Where(IndexMatches);

            /// <summary>
            /// Name uses a case-sensitive ordinal substring match, so the value "Valve" keeps a
            /// control named "InletValve2" but not "inletvalve". The other three predicates are
            /// exact equality tests.
            /// </summary>
            private bool NameMatches(AssignableControl control) => control.Id.Name.Contains(name);
            private bool RegularityMatches(AssignableControl control) => control.Id.Regularity == regularity;
            private bool RegularMatches(AssignableControl control) => control.Id.Regular == regular;
            private bool IndexMatches(AssignableControl control) => control.Id.Index == index;
        }
    }
}
