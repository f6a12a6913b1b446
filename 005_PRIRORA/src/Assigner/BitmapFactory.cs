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
    /// Lists the available controls that match the given filters.
    /// </summary>
    internal sealed class BitmapFactory : ListControlsCommand
    {
        /// <summary>
        /// Provides the controls to query.
        /// </summary>
        private readonly ResultOutput.GetResults<AssignableControl> getResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapFactory"/> class.
        /// </summary>
        /// <param name="keys">The command keys.</param>
        /// <param name="scope">The command description.</param>
        /// <param name="getResults">Provides the controls to query.</param>
        public BitmapFactory(String keys, String scope, ResultOutput.GetResults<AssignableControl> getResults) : base()
        {
            this.getResults = getResults;

            // The command runs Exec with the standard list arguments, so the filters accepted
            // match the base list command.
            Cmd = new Cmd(keys, scope, Exec, StandardArguments.ToArray());
        }

        private void Exec(UserArgumentValues args)
        {
            // The query is disposed when listing ends, even if a filter or query throws.
            using (Query<AssignableControl> query = new Query<AssignableControl>(getResults))
            {
                // Filters are added before running, so the results hold only controls that match
                // all filters.
                AddFiltersToQuery(args, query);
                RunQueries(args, query);

            }
        }


       
    }
}
