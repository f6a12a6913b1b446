/*
 * Exposes a listing command for assignable controls: the constructor keeps the supplied results
 * source and builds a Cmd from the inherited standard arguments, and Execute wraps that source in
 * a query, applies the user's filters and runs it.
 */
namespace PRIRORA.AssignerLib;

using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;

internal sealed class ServerHelper : ListControlsCommand
{
    private readonly GetResults<AssignableControl> pathAvailable;

    public ServerHelper
        (
            string kind, string stateParameter, GetResults<AssignableControl> parent
        )
    {
        pathAvailable = parent;

        Cmd = new Cmd(kind, stateParameter, Execute, StandardArguments.ToArray());
    }

    private void Execute
        (
            UserArgumentValues userArgumentValues
        )
    {
        // The query is disposed by the using block once it has run.
        using (var query = new Query<AssignableControl>(pathAvailable))
        {
            AddFiltersToQuery(userArgumentValues, query);
            RunQueries(userArgumentValues, [query]);
        }
    }
}
