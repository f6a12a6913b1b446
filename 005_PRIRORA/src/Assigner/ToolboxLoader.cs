/*
 * Implements a control-listing command. The constructor keeps the result source and builds a Cmd
 * from the inherited standard arguments; each run builds a fresh query, applies the user's
 * filters, runs it and disposes it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using System.Linq;
using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.AssignerLib
{
    internal sealed class ToolboxLoader : ListControlsCommand
    {
        #region Private Fields

        private readonly GetResults<AssignableControl> queries;

        #endregion

        #region Public Constructors

        public ToolboxLoader(string commandName, string description, GetResults<AssignableControl> userQueries)
        {
            queries = userQueries;
            // ToArray copies into the command the standard arguments present at construction.
            Cmd = new Cmd(commandName, description, CloneView, StandardArguments.ToArray());
        }

        #endregion

        #region Private Methods

        private void CloneView(UserArgumentValues argumentValues)
        {
            using (var query = new Query<AssignableControl>(queries))
            {
                AddFiltersToQuery(argumentValues, query);

                RunQueries(argumentValues, query);
            }
        }

        #endregion
    }
}
