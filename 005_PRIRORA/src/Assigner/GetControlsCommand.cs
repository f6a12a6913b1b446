/*
 * Registers a command for AssignableControl results whose handler builds one query from the
 * supplied getResults, applies the inherited filter step with the user's arguments, and runs it as
 * a one-element batch.
 */
using System.Linq;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.AssignerLib;

namespace PRIRORA.AssignerLib
{
    internal sealed class GetControlsCommand : ListControlsCommand
    {
        private readonly GetResults<AssignableControl> getResults;

        public GetControlsCommand(string name, string description, GetResults<AssignableControl> getResults)
        {
            this.getResults = getResults;
            Cmd = new Cmd(name, description, Execute, StandardArguments.ToArray());
        }

        private void Execute(UserArgumentValues args)
        {
            // The using block disposes the query once RunQueries returns, and also when either
            // step throws.
            using (var query = new Query<AssignableControl>(getResults))
            {
                AddFiltersToQuery(args, query);
                RunQueries(args, new[] { query });
            }
        }
    }
}
