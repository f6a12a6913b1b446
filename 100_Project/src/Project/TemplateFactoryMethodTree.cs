using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.WorkElement;

namespace Project
{
    /// <summary>
    /// A WorkElement to clear the loaded data set of the specified clients.
    /// </summary>
    internal class TemplateFactoryMethodTree : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> targetList;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateFactoryMethodTree"/> class.
        /// </summary>
        /// <param name="assignedData">The logger data set identifier.</param>
        /// <param name="requestor">The work element requester.</param>
        /// <param name="targetList">The targets to be cleared.</param>
        public TemplateFactoryMethodTree(int assignedData, string requestor, List<ProxyClient> targetList) :
            base(assignedData, requestor, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            this.targetList = targetList;
        }

        /// <summary>
        /// Finish the job (executes in the context of the worker thread).
        /// </summary>
        protected override void DoTheWork()
        {
            // Work out which of the chosen clients are in data
            List<ProxyClient> clientsToClear = this.targetList.Where(q => q.CommsReady && q.Details.AssignedToData()).ToList();

            // When no target qualifies, the base work is skipped entirely, so nothing is cleared.
            if (clientsToClear.Count > 0)
            {
                // Clients are registered before the base work runs, because that base run is what
                // clears them.
                AddClients(clientsToClear);
                base.DoTheWork();
            }
        }
    }
}
