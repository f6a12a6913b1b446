/*
 * Implements a function-listing command over AssignableFunction results. The constructor keeps the
 * result source and registers SelectQueue, and each run builds a fresh query from that source.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace PRIRORA.AssignerLib
{
    internal sealed class TreeNodeResolver : ListFunctionsCommand
    {
        #region Private Fields

        private readonly GetResults<AssignableFunction> queries;

        #endregion

        #region Public Constructors

        public TreeNodeResolver(string uniqueId, string description, GetResults<AssignableFunction> userQueries)
        {
            queries = userQueries;
            Cmd = new Cmd(uniqueId, description, SelectQueue, StandardArguments.ToArray());
        }

        #endregion

        #region Private Methods

        private void SelectQueue(UserArgumentValues argumentValues)
        {
            using (var query = new Query<AssignableFunction>(queries))
            {
                // Filters are added before the query runs; the using block disposes the query even
                // if either step throws.
                AddFiltersToQuery(argumentValues, query);

                RunQueries(argumentValues, query);
            }
        }

        #endregion
    }
}
