using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Runs the safe shutdown of the project items on a proxy client.
    /// </summary>
    internal class ClientProviderEditorSerializer : ToolboxFactoryEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientProviderEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string, normally used to add to existing lists.
        /// </param>
        /// <param name="containerDisposed">
        /// The Proxy client to connect to.
        /// </param>
        public ClientProviderEditorSerializer(WorkElement parentUri, string cancelAvailable, ProxyClient containerDisposed)
            : base(parentUri, cancelAvailable, containerDisposed)
        {
        }

        /// <summary>
        /// Do the work. Note that order is important - see code notes, especially around
        /// when we switch from commandmode default to something else.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Go through the Client elements and run them.
            foreach (var workMode in this.TestAction())
            {
                // Run completes before the description is added, so the feedback lists only the
                // steps that have been reached.
                workMode.Run();

                //// Add the WorkElement description.
                this.FeedbackData.Add(new WorkElementStringData { StringData = workMode.Info.UserDescription });
            }
        }

        /// <summary>
        /// Get something to do.
        /// </summary>
        /// <returns>The work.</returns>
        private IEnumerable<WorkElement> TestAction()
        {
            //// Assemble the list of actions in the right order.
            var workCommandMode = new List<WorkElement>
                                  {
                                      new ClientWorkElement(
                                          this, this.Proxy, new CommandModeWorkRequest(this.Proxy.Details.TagName, PRIRORA.NetworkTypes.CommandMode.Play))
                                  };

            // The list is reversed in place, so the items are shut down in the opposite order to
            // the one the queue returns.
            var workOrder = this.ReduceQueue();

            workOrder.Reverse();
            // All the shutdown requests are queued before any wait, so the shutdowns proceed
            // together and are then awaited in turn. Play mode comes first and Default comes last,
            // after every wait.
            workCommandMode.AddRange(this.AddDockingPane(workOrder));
            workCommandMode.AddRange(this.SearchDevice(workOrder));

            //// Change command mode.
            workCommandMode.Add(
                new ClientWorkElement(
                    this, this.Proxy, new CommandModeWorkRequest(this.Proxy.Details.TagName, PRIRORA.NetworkTypes.CommandMode.Default)));

            // The list is built eagerly, so the order is fixed before any step runs.
            return workCommandMode;
        }

        /// <summary>
        /// Create the safe shutdown requests for the items.
        /// </summary>
        /// <param name="parentUri">The collection of project items.</param>
        /// <returns>The work elements.</returns>
        private IEnumerable<ClientWorkElement> AddDockingPane(IEnumerable<ProjectItemStatusData> parentUri)
        {
            // ToList creates the work elements at once instead of on each enumeration.
            return parentUri.Select(PublishFunction).ToList();
        }

        /// <summary>
        /// Create the requests that wait for the safe shutdown of the items to complete.
        /// </summary>
        /// <param name="parentUri">The collection of project items.</param>
        /// <returns>The work elements.</returns>
        private IEnumerable<ClientWorkElement> SearchDevice(IEnumerable<ProjectItemStatusData> parentUri)
        {
            return parentUri.Select(UnregisterVector).ToList();
        }

        /// <summary>
        /// Creates a safe shutdown request for an item.
        /// </summary>
        /// <param name="parentUri">The project item.</param>
        /// <returns>The clientWorkElement.</returns>
        private ClientWorkElement PublishFunction(ProjectItemStatusData parentUri)
        {
            return
                   new ClientWorkElement(
                                        this, this.Proxy, new SafeShutdownWorkRequest(parentUri.ItemName, this.Proxy.Details.TagName));
        }

        /// <summary>
        /// Creates a request that waits for the safe shutdown of an item to complete.
        /// </summary>
        /// <param name="parentUri">The project item.</param>
        /// <returns>The WorkElement.</returns>
        private ClientWorkElement UnregisterVector(ProjectItemStatusData parentUri)
        {
            return
                   new ClientWorkElement(
                                         this,
                                         this.Proxy,
                                         new WaitForSafeShutdownCompletionWorkRequest(parentUri.ItemName, this.Proxy.Details.TagName));
        }
    }
}
