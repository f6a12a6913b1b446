using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Diagnostics
{
    /// <summary>
    /// Base of the commands that list assignable controls: the name, regularity, regular and index
    /// switches filter the list, which is printed a page at a time.
    /// </summary>
    public abstract class ListControlsCommand
    {
        private const string NameArg = "name";
        private const string RegularityArg = "regularity";
        private const string RegularArg = "regular";
        private const string IndexArg = "index";

        /// <summary>The filtering switches, a new array on every read.</summary>
        protected static Argument[] StandardArguments => new Argument[]
        {
            new SwitchValueArgument('n', NameArg, "Control name enclosed in quotes."),
            new SwitchValueArgument('a', RegularityArg, "Control AssignerRegularity."),
            new SwitchValueArgument('r', RegularArg, "Control regular."),
            new SwitchValueArgument('i', IndexArg, "Control index."),
        };

        public Cmd Cmd { get; protected set; }

        /// <summary>
        /// Adds a filter for each switch given; several switches must all match. The name matches
        /// as a case-sensitive substring.
        /// </summary>
        protected virtual Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
        {
            if (args.GetValueForArgument(NameArg, out string name))
                query.AddFilter(controls => controls.Where(c => c.Id.Name.Contains(name)));
            if (args.GetEnumValueForArgument(RegularityArg, out AssignerRegularity regularity))
                query.AddFilter(controls => controls.Where(c => c.Id.Regularity == regularity));
            if (args.GetInt32ValueForArgument(RegularArg, out int regular))
                query.AddFilter(controls => controls.Where(c => c.Id.Regular == regular));
            if (args.GetInt32ValueForArgument(IndexArg, out int index))
                query.AddFilter(controls => controls.Where(c => c.Id.Index == index));
            return query;
        }

        /// <summary>Runs the queries and prints what they found.</summary>
        protected void RunQueries(UserArgumentValues args, params Query<AssignableControl>[] queries)
        {
            queries.SelectMany(q => q.Run()).ToArray().PrintInBlocks(ShowControl);
        }

        private static void ShowControl(AssignableControl control)
        {
            control.Show("  ");
            Console.WriteLine();
        }
    }
}
