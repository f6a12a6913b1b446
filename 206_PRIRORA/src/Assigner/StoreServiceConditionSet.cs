/*
 * Runs a single-source function listing: the query wraps getResults, gets one filter for each
 * switch present, is printed or exported through AddAspect, and is disposed by the using block.
 */
namespace PRIRORA.Assigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics;
    using PRIRORA.NetworkTypes;

    internal sealed class StoreServiceConditionSet: BookmarkAttributeConditionSet {
        private readonly ResultOutput.GetResults<AssignableFunction> getResults;

        public StoreServiceConditionSet(string commandLineName, string description, ResultOutput.GetResults<AssignableFunction> getResults) {
            this.getResults = getResults;

            Cmd = new Cmd(commandLineName, description, Execute, NavigateDomain);
        }

        private void Execute(UserArgumentValues args) {
            using (Query<AssignableFunction> query = new Query<AssignableFunction>(getResults)) {
                // Filters are added to this query in place, and the reference returned is the same
                // object.
                ListPackage(args, query);
                AddAspect(args, new[] {query});
            }
        }
    }
}
