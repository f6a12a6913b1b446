using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
	#region Load proxy worklement base

    /// <summary>
    /// Parent class of ActivityStreamActivityService
    /// </summary>
    abstract class ResourceTypeActivityService : WorkElement
    {
		/// <summary>
		/// Proxy client the requests are generated for
		/// </summary>
        protected ProxyClient Proxy { get; set; }

        protected ResourceTypeActivityService(WorkElement previous, string itemName, ProxyClient proxyClient)
		:base(previous,itemName)
        {
			Proxy = proxyClient;
        }

        /// <summary>
        /// Generate requests that wait for the load of each project item to complete
        /// </summary>
        /// <param name="allProjectItemStatuses"></param>
        /// <returns></returns>
		protected IEnumerable<ClientWorkElement> TestToolbox(IEnumerable<ProjectItemStatusData> allProjectItemStatuses)
		{
            var workElements = new List<ClientWorkElement>();

            foreach (var itemStatus in allProjectItemStatuses)
            {
                var waitForLoadRequest = new WaitForLoadCompletionWorkRequest(itemStatus.ItemName,Proxy.Details.TagName);
                workElements.Add(new ClientWorkElement(this,Proxy,waitForLoadRequest));
            }

            return workElements;
        }

        /// <summary>
        /// Get the status of all non-conductor project items from the client
        /// </summary>
        /// <returns></returns>
		protected List<ProjectItemStatusData> RebuildMenuItem()
		{
			var getItemsStatus = new ClientWorkElement( this, Proxy,
				new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
			// Runs synchronously so the status list is available before requests are built.
			getItemsStatus.Run();

			// Conductor items are excluded from both loading and waiting.
			return getItemsStatus.OutputData.OfType<ProjectItemStatusData>()
							.Where(item => item.ItemType != ProjectItemType.Conductor).ToList();
		}
    }
	#endregion
}
