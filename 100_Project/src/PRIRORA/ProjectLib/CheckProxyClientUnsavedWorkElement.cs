/*
 * Asks one proxy client for the status of its items and passes every returned item status on as
 * both output and feedback of this element. A child ClientWorkElement carries a
 * GetItemsStatusWorkRequest for the client's tag name and runs synchronously. Its output is then
 * filtered down to ProjectItemStatusData.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A class that handles checking for unsaved work in the console.
    /// </summary>
    public class CheckProxyClientUnsavedWorkElement : WorkElement
    {
        private readonly ProxyClient proxyClient;

        public CheckProxyClientUnsavedWorkElement(WorkElement parentElement, string description, ProxyClient proxyClient)
            : base(parentElement, description)
        {
            this.proxyClient = proxyClient;
        }

        protected override void DoTheWork()
        {
            ClientWorkElement clientWorkElement = new ClientWorkElement(this, proxyClient,
                new GetItemsStatusWorkRequest(proxyClient.Details.TagName, ItemsGetMode.NoMergeRequests));

            clientWorkElement.Run();

            CollectUnsaved(clientWorkElement.OutputData);
        }

        private void CollectUnsaved(IEnumerable<WorkElementData> data)
        {
            // Every ProjectItemStatusData entry is kept, with no further status test here, and an
            // empty result adds nothing to either list.
            var unsaved = data.OfType<ProjectItemStatusData>().ToList();

            if (unsaved.Count > 0)
            {
                OutputData.AddRange(unsaved);
                FeedbackData.AddRange(unsaved);
            }
        }
    }
}
