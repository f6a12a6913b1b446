namespace Project
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// The save work list.
    /// </summary>
    internal class AspectSerializerActivityQueue : DriveTypeActivityQueue
    {
        #region ctors

        /// <inheritdoc />
        public AspectSerializerActivityQueue(WorkElement parentForErrorAndInfo, string description, ProxyClient proxyClient)
            : base(parentForErrorAndInfo, description, proxyClient)
        {
        }

        #endregion

        #region methods

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // The item status is fetched while the list is built, before any of its commands run,
            // including the safe shutdown mode change.
            var workElements = this.CreateSaveProcess().ToList();
            WorkElement normalMode = workElements[workElements.Count - 1];
            try
            {
                foreach (WorkElement we in workElements.Take(workElements.Count - 1))
                {
                    // Steps run strictly in list order; an exception stops the rest, but the
                    // final return to normal mode still runs.
                    we.Run();
                    // A user description is recorded after each step as progress feedback.
                    this.FeedbackData.Add(new WorkElementStringData() { StringData = we.Info.UserDescription });
                }
            }
            finally
            {
                normalMode.Run();
                this.FeedbackData.Add(new WorkElementStringData() { StringData = normalMode.Info.UserDescription });
            }
        }

        /// <summary>
        /// The create save process.
        /// </summary>
        /// <returns>
        /// A list of work elements.
        /// </returns>
        private IEnumerable<WorkElement> CreateSaveProcess()
        {
            // Give commands to the client processor in turn
            var lSaveProcess = new List<WorkElement>();

            // First set the client processors mode to safe shutdown
            lSaveProcess.Add(new ClientWorkElement(this, this.Proxy, new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.SafeShutdown)));

            // Then pull in the most up to date items status from the client
            List<ProjectItemStatusData> lIsd = this.UpdateItemsStatus();

            // Items are handled in the reverse of the order the client reported them.
            lIsd.Reverse();

            // Add the commands
            lSaveProcess.AddRange(this.CreateBeginSavesCommands(lIsd));
            // Every item is asked to begin its shutdown before any wait starts, so the items can
            // shut down concurrently rather than one at a time.
            lSaveProcess.AddRange(this.CreateEndSavesCommands(lIsd));

            // Add a command that guarantees return back to normal ops
            lSaveProcess.Add(new ClientWorkElement(this, this.Proxy, new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.Normal)));
            // The order is: safe shutdown mode, begin shutdown for each item, wait for each item,
            // then normal mode.
            return lSaveProcess;
        }

        /// <summary>
        /// Create a list of client processor commands that save the given items and nothing else.
        /// </summary>
        /// <param name="items">
        /// The items.
        /// </param>
        /// <returns>
        /// List of work elements assignable to this.workList.
        /// </returns>
        private IEnumerable<ClientWorkElement> CreateBeginSavesCommands(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(o => new ClientWorkElement(this, this.Proxy, new SafeShutdownWorkRequest(o.ItemName, this.Proxy.Details.TagName))).ToList();
        }

        /// <summary>
        /// The create end saves commands.
        /// </summary>
        /// <param name="items">
        /// The items.
        /// </param>
        /// <returns>
        /// A list of work elements.
        /// </returns>
        private IEnumerable<ClientWorkElement> CreateEndSavesCommands(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(o => new ClientWorkElement(this, this.Proxy, new WaitForSafeShutdownCompletionWorkRequest(o.ItemName, this.Proxy.Details.TagName))).ToList();
        }
        #endregion
    }
}
