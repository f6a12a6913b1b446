using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Diagnostics
{
    /// <summary>
    /// Base of the commands that list assignable functions: the name, regularity, regular and index
    /// switches filter the list, which is printed a page at a time.
    /// </summary>
    public abstract class ListFunctionsCommand
    {
        private const string NameArg = "name";
        private const string RegularityArg = "regularity";
        private const string RegularArg = "regular";
        private const string IndexArg = "index";

        /// <summary>The filtering switches, a new array on every read.</summary>
        protected static Argument[] StandardArguments => new Argument[]
        {
            new SwitchValueArgument('n', NameArg, "Function name enclosed in quotes."),
            new SwitchValueArgument('a', RegularityArg, "Function AssignerRegularity."),
            new SwitchValueArgument('r', RegularArg, "Function regular."),
            new SwitchValueArgument('i', IndexArg, "Function index."),
        };

        public Cmd Cmd { get; protected set; }

        /// <summary>
        /// Adds a filter for each switch given; several switches must all match. The name matches
        /// as a case-sensitive substring.
        /// </summary>
        protected virtual Query<AssignableFunction> AddFiltersToQuery(UserArgumentValues args, Query<AssignableFunction> query)
        {
            if (args.GetValueForArgument(NameArg, out string name))
                query.AddFilter(functions => functions.Where(f => f.Id.Name.Contains(name)));
            if (args.GetEnumValueForArgument(RegularityArg, out AssignerRegularity regularity))
                query.AddFilter(functions => functions.Where(f => f.Id.Regularity == regularity));
            if (args.GetInt32ValueForArgument(RegularArg, out int regular))
                query.AddFilter(functions => functions.Where(f => f.Id.Regular == regular));
            if (args.GetInt32ValueForArgument(IndexArg, out int index))
                query.AddFilter(functions => functions.Where(f => f.Id.Index == index));
            return query;
        }

        /// <summary>Runs the queries and prints what they found.</summary>
        protected void RunQueries(UserArgumentValues args, params Query<AssignableFunction>[] queries)
        {
            queries.SelectMany(q => q.Run()).ToArray().PrintInBlocks(ShowFunction);
        }

        private static void ShowFunction(AssignableFunction function)
        {
            function.Show("  ");
            Console.WriteLine();
        }
    }
}
