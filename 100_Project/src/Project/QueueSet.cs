/*
 * A version-check worker for one proxy client. Its run fetches the client's item statuses and
 * matches each one to input ProjectItemData. It adds the extracted data headers to a single
 * LineSite child that carries a ClientCheckDataVersionWorkRequest, then runs that child.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Controls;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class QueueSet : StreamSet
    {
        private readonly LineSite parentWindow;

        public QueueSet(FileSerializer parent, string name, ImageQueue proxy)
            : base(parent, name, proxy)
        {
            this.parentWindow = new LineSite(
                this,
                "Check data version for " + proxy.Details.TagName,
                proxy,
                new ClientCheckDataVersionWorkRequest(proxy.Details.TagName));
        }

        protected override void ToggleAssistant()
        {
            var statuses = this.ClearPane();
            IEnumerable<ProjectItemStatusData> items = statuses.Where(item => item.ItemType != ProjectItemType.sessionPosition);
            foreach (var status in items)
            {
                // For an idInstance status, TestMenuItem puts exact matches before prefixed
                // children, so FirstOrDefault takes the exact item when there is one.
                ProjectItemData itemData = this.TestMenuItem(this.InputData.OfType<ProjectItemData>(), status).FirstOrDefault();
                if (itemData != null)
                {
                    this.parentWindow.InputData.Add(new ProjectItemData(this.parentWindow.Proxy.Details.TagName, ClientDataHeader.ExtractDataheader(itemData.Data)));
                }
            }

            // The check runs even when nothing matched, with an empty input list.
            this.parentWindow.UpdateMethod();
        }
    }
}
