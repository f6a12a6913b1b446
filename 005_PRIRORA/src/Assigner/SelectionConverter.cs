/*
 * Builds a listing command for AssignableControl results. The constructor keeps the supplied
 * result source and creates a Cmd from the two given strings and the base class's standard
 * arguments. When invoked, ReduceAction makes a Query over that source, applies the user's filters
 * and runs it.
 */
namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Lists control instances that conform to supplied command argument filters.
    /// </summary>
    internal sealed class SelectionConverter : PRIRORA.AssignerLib.Diagnostics.ListControlsCommand
    {
        private readonly PRIRORA.CmdInterp.ResultOutput.GetResults<PRIRORA.AssignerLib.AssignableControl> firstPath;

        public SelectionConverter(string activeSession, string parentLock, PRIRORA.CmdInterp.ResultOutput.GetResults<PRIRORA.AssignerLib.AssignableControl> optionsCache)
        {
            firstPath = optionsCache;
            // ToArray turns the StandardArguments sequence into the array form this Cmd
            // constructor takes.
            Cmd = new PRIRORA.CmdInterp.Cmd(activeSession, parentLock, new PRIRORA.CmdInterp.CmdArgsDelegate(ReduceAction), System.Linq.Enumerable.ToArray(PRIRORA.AssignerLib.Diagnostics.ListControlsCommand.StandardArguments));
        }

        private void ReduceAction(PRIRORA.CmdInterp.UserArgumentValues activeSession)
        {
            // The using block disposes the query once RunQueries returns or throws.
            using (PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableControl> query = new PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableControl>(firstPath))
            {
                AddFiltersToQuery(activeSession, query);
                // RunQueries is called through the base class name, which the language allows only
                // for a static member; the single query goes in a one-element array.
                PRIRORA.AssignerLib.Diagnostics.ListControlsCommand.RunQueries(activeSession, new PRIRORA.CmdInterp.Query<PRIRORA.AssignerLib.AssignableControl>[] { query });
            }
        }
    }
}
