/*
 * Builds a listing command for AssignableFunction results. The constructor keeps the supplied
 * result source and creates a Cmd from the two given strings and the base class's standard
 * arguments. When invoked, IncreaseDeployment makes a Query over that source, applies the user's
 * filters and runs it.
 */
namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Lists function instances that conform to supplied command argument filters.
    /// </summary>
    internal sealed class ImageEditor : PRIRORA.AssignerLib.Diagnostics.ListFunctionsCommand
    {
        private readonly PRIRORA.CmdInterp.ResultOutput.GetResults<PRIRORA.AssignerLib.AssignableFunction> firstPath;

        public ImageEditor(string activeSession, string parentLock, PRIRORA.CmdInterp.ResultOutput.GetResults<PRIRORA.AssignerLib.AssignableFunction> optionsCache)
        {
            firstPath = optionsCache;
            // ToArray turns the StandardArguments sequence into the array form this Cmd
            // constructor takes.
            Cmd = new PRIRORA.CmdInterp.Cmd(activeSession, parentLock, new PRIRORA.CmdInterp.CmdArgsDelegate(IncreaseDeployment), System.Linq.Enumerable.ToArray(PRIRORA.AssignerLib.Diagnostics.ListFunctionsCommand.StandardArguments));
        }

        private void IncreaseDeployment(PRIRORA.CmdInterp.UserArgumentValues activeSession)
        {
            // The using block disposes the query once RunQueries returns or throws.
            using (PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableFunction> query = new PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableFunction>(firstPath))
            {
                AddFiltersToQuery(activeSession, query);
                // RunQueries takes an array of queries, so the single filtered query is wrapped in
                // a one-element array.
                RunQueries(activeSession, new PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableFunction>[] { query });
            }
        }
    }
}
