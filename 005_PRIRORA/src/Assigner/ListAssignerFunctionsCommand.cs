/*
 * Builds a function-listing command from a supplied name, description and result delegate, using
 * the standard arguments inherited from ListFunctionsCommand. When run, ListFunctions opens a
 * Query over the delegate's AssignableFunction results, applies the user's filter arguments, runs
 * it, and disposes the query afterwards.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// This command outputs all the assigner functions present in Assigner.
    /// </summary>
    internal sealed class ListAssignerFunctionsCommand : ListFunctionsCommand {
        private readonly GetResults<AssignableFunction> getResults;

        public ListAssignerFunctionsCommand(string name, string description, GetResults<AssignableFunction> getResults) {
            this.getResults = getResults;
            Cmd = new Cmd(name,
                          description,
                          ListFunctions,
                          StandardArguments.ToArray());
        }

        #region Private Members

        private void ListFunctions(UserArgumentValues args) {
            using(var e = new Query<AssignableFunction>(getResults)) {
                AddFiltersToQuery(args, e);
                RunQueries(args, e);
            }
        }

        #endregion
    }
}
