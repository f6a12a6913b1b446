using PRIRORA.NetworkTypes;
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.CommandProcessor;
using PRIRORA.CmdInterp.ListProcessing;
using PRIRORA.AssignerLib.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Lists the available functions that match the given filters.
    /// </summary>
    internal sealed class ToolboxTree : ListFunctionsCommand
    {
        /// <summary>
        /// Provides the functions to query.
        /// </summary>
        private readonly ResultOutput.GetResults<AssignableFunction> getResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxTree"/> class.
        /// </summary>
        /// <param name="keys">The command keys.</param>
        /// <param name="scope">The command description.</param>
        /// <param name="getResults">Provides the functions to query.</param>
        public ToolboxTree(String keys, String scope, ResultOutput.GetResults<AssignableFunction> getResults) : base()
        {
            this.getResults = getResults;

            // The command runs Exec with the standard list arguments, so the filters accepted
            // match the base list command.
            Cmd = new Cmd(keys, scope, Exec, StandardArguments.ToArray());
           
        }

        private void Exec(UserArgumentValues args)
        {
            // The query is disposed when listing ends, even if a filter or query throws.
            using (Query<AssignableFunction> query = new Query<AssignableFunction>(getResults))
            {
                // Filters are added before running, so the results hold only functions that match
                // all filters.
                AddFiltersToQuery(args, query);
                RunQueries(args, query);
            }
        }
    }
}
