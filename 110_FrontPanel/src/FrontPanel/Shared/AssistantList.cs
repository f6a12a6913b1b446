namespace FrontPanel.Shared
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Function for selecting the plugin session machine
    /// </summary>
    internal class AssistantList : Plugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantList"/> class.
        /// </summary>
        /// <param name="processName">The process name.</param>
        /// <param name="temporaryPriority">The temporary priority.</param>
        /// <param name="processIndex">Index of the process.</param>
        /// <param name="remoteIndex">Index of the remote.</param>
        /// <param name="dbKey">The database key.</param>
        public AssistantList(string processName, AssignerRegularity temporaryPriority, int processIndex, int remoteIndex, string dbKey)
            : base(new TextValueEventArgs(dbKey))
        {
            // The DialogList is given both a short and a long label for the query state, and all
            // three parts are handed this function as their owner.
            this.ReduceDatabase(new DialogList(processName, temporaryPriority, processIndex, remoteIndex, new[] { "QryS", "Query State" }, this), new StubStack(this), new DeploymentScope(this));
        }

        /// <summary>
        /// Processes the machine
        /// </summary>
        protected override void UpdateHardware()
        {
            // this function does not process.
        }
    }
}
