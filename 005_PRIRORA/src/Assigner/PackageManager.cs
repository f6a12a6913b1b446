/*
 * Exposes a listing command for assignable functions: the constructor stores the results supplier
 * and builds a Cmd with the inherited standard arguments, and Execute queries that supplier with
 * the user's filters.
 */
namespace PRIRORA.AssignerLib
{
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Diagnostics;
    using PRIRORA.CmdInterp;
    using static PRIRORA.CmdInterp.ResultOutput;

    internal sealed class PackageManager : ListFunctionsCommand
    {
        private readonly GetResults<AssignableFunction> pathAvailable;

        public PackageManager
            (string kind, string stateParameter, GetResults<AssignableFunction> contextTracer)
        {
            pathAvailable = contextTracer;

            Cmd = new Cmd(kind, stateParameter, Execute, StandardArguments.ToArray());
        }

        private void Execute
            (UserArgumentValues userArgumentValues)
        {
            // The using block disposes the query even when filtering or running throws.
            using (Query<AssignableFunction> query = new Query<AssignableFunction>(pathAvailable))
            {
                AddFiltersToQuery(userArgumentValues, query);

                RunQueries(userArgumentValues, [query]);
            }
        }
    }
}
