/*
 * Collects the unsaved status of all project items for one proxy. ToggleAssistant builds a
 * LineSite child carrying a ClientGetItemsStatusWorkRequest for the proxy's TagName in All mode
 * and runs it directly with UpdateMethod. It then passes the child's OutputData to ClearProcess.
 */
using System.Collections.Generic;
using System.Linq;
using DirectData = PRIRORA.NetworkTypes.DirectData;

namespace Project
{
        public class ServerToken : Project.FileSerializer
        {
            private readonly Project.ImageQueue proxy;

            /// <summary>
            /// proxy must not be null, because ToggleAssistant reads proxy.Details.
            /// </summary>
            public ServerToken(Project.FileSerializer parent, string name, Project.ImageQueue proxy) : base(parent, name, null)
    {
        this.proxy = proxy;
    }

        protected override void ToggleAssistant()
        {
            var getAllItemsStatus = new LineSite(this, "Get unsaved status of all items", this.proxy, new DirectData.ClientGetItemsStatusWorkRequest(this.proxy.Details.TagName, DirectData.ItemsGetMode.All));
            getAllItemsStatus.UpdateMethod();

            this.ClearProcess(getAllItemsStatus.OutputData);
        }

        /// <summary>
        /// Keeps only ProjectItemStatusData entries and adds the same objects to both OutputData
        /// and FeedbackData. If no such entry exists, nothing is added.
        /// </summary>
        private void ClearProcess(IEnumerable<DirectData.WorkElementData> items)
        {
            List<DirectData.ProjectItemStatusData> list = items.OfType<DirectData.ProjectItemStatusData>().ToList<DirectData.ProjectItemStatusData>();
            if (list.Any<DirectData.ProjectItemStatusData>())
            {
                this.OutputData.AddRange(list);
                this.FeedbackData.AddRange(list);
            }
        }
    }
}
