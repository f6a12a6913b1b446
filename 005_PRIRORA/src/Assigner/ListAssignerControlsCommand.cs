/*
 * Builds a control-listing command from a supplied name, description and result delegate, using
 * the standard arguments inherited from ListControlsCommand. When run, ListControls opens a Query
 * over the delegate's AssignableControl results, applies the user's filter arguments, runs it, and
 * disposes the query afterwards.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// This command outputs all the assigner controls present in Assigner.
    /// </summary>
    internal sealed class ListAssignerControlsCommand : ListControlsCommand {
        private readonly GetResults<AssignableControl> getResults;

        public ListAssignerControlsCommand(string name, string description, GetResults<AssignableControl> getResults) {
            this.getResults = getResults;
            Cmd = new Cmd(name,
                          description,
                          ListControls,
                          StandardArguments.ToArray());
        }

        #region Private Members

        private void ListControls(UserArgumentValues args) {
            using(var e = new Query<AssignableControl>(getResults)) {
                AddFiltersToQuery(args, e);
                RunQueries(args, e);
            }
        }

        #endregion
    }
}
