/*
 * Represents one device in the project tree. UncheckReference builds a request for the unsaved
 * status of all the device's items, keyed by its tag name with ItemsGetMode.NoMergeRequests, and
 * calls OrderIcon on it. It then copies every ProjectItemStatusData from the request's output into
 * both OutputData and FeedbackData.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    public class ReferenceDictionaryRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly DeviceEventArgsRegistryTree device;

        public ReferenceDictionaryRegistryTree(
            MenuItemQueueRegistryTree parent, 
            string description, 
            DeviceEventArgsRegistryTree targetDevice)
            :
                base(
                    parent, 
                    description)
        {
            this.device = targetDevice;
        }
        
        protected override void UncheckReference()
        {
            ImageSettingsRegistryTree request = new ImageSettingsRegistryTree(
                this, 
                "Get unsaved status of all items", 
                this.device,
                new GetItemsStatusWorkRequest(
                    this.device.Details.TagName, 
                    ItemsGetMode.NoMergeRequests ));

            request.OrderIcon();
            this.AddStatusItems(request.OutputData);
        }

        private void AddStatusItems(IEnumerable<WorkElementData> items)
        {
            // Other WorkElementData types are dropped, and an empty result leaves both lists
            // untouched.
            List<ProjectItemStatusData> statusItems = items.OfType<ProjectItemStatusData>().ToList();
            if (statusItems.Any())
            {
                this.OutputData.AddRange(statusItems);
                this.FeedbackData.AddRange(statusItems);
            }
        }
    }
}
