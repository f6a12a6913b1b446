/*
 * Runs a single-source control listing: the query is built over the getResults delegate, filtered
 * by the switches, shown or exported, and disposed when the using block ends.
 */
namespace PRIRORA.Assigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics;
    using PRIRORA.NetworkTypes;

    internal sealed class ConnectionTypeConditionSet: AddinTypeConditionSet {
        private readonly ResultOutput.GetResults<AssignableControl> getResults;

        public ConnectionTypeConditionSet(string commandLineName, string description, ResultOutput.GetResults<AssignableControl> getResults) {
            this.getResults = getResults;

            Cmd = new Cmd(commandLineName, description, Execute, DetachWindow);
        }

        private void Execute(UserArgumentValues args) {
            // IncreaseConnection adds its filters to this same query, so its return value can be
            // ignored.
            using (Query<AssignableControl> query = new Query<AssignableControl>(getResults)) {
                IncreaseConnection(args, query);
                DisableClient(args, new[] {query});
            }
        }
    }
}
