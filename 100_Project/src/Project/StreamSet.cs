/*
 * An abstract base for workers bound to one proxy client. It provides helpers that build LineSite
 * workers for client requests. ClearPane creates and immediately runs an items-status request and
 * returns the status records it produced. DeleteMemory creates one wait-for-load-completion worker
 * per status item but runs none of them. TestMenuItem picks out the input item data that belongs
 * to a status entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Controls;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class StreamSet : FileSerializer
    {
        private ImageQueue lastCategory;

        /// <summary>
        /// Initialize a new instance of the Worker class
        /// </summary>
        /// <param name="parent">Parent worker</param>
        /// <param name="name">Name of the worker</param>
        /// <param name="proxy">Client Data Context</param>
        protected StreamSet(FileSerializer parent, string name, ImageQueue proxy)
            : base(parent, name)
        {
            this.Proxy = proxy;
        }

        protected ImageQueue Proxy
        {
            get
            {
                return this.lastCategory;
            }

            set
            {
                this.lastCategory = value;
            }
        }

        /// <summary>
        /// The list is filled eagerly, so every worker exists once this returns, and running them
        /// is left to the caller. Empty input gives an empty list.
        /// </summary>
        protected IEnumerable<LineSite> DeleteMemory(IEnumerable<ProjectItemStatusData> items)
        {
            var works = new List<LineSite>();
            foreach (var data in items)
            {
                var request = new ClientWaitForLoadCompletionWorkrequest(data.ItemName, this.Proxy.Details.TagName);
                var work = new LineSite(this, "Wait for Load/Clear finish on item " + data.ItemName, Proxy, request);
                works.Add(work);
            }

            return works;
        }

        /// <summary>
        /// A work that holding Items status data
        /// </summary>
        /// <returns>list of data</returns>
        protected List<ProjectItemStatusData> ClearPane()
        {
            var work = new LineSite(
                this,
                "Get project items status",
                this.Proxy,
                new ClientGetItemsStatusWorkRequest(this.Proxy.Details.TagName, ItemsGetMode.childHandler));

            work.UpdateMethod();
            // OfType drops output that is not ProjectItemStatusData, and the filter also removes
            // sessionPosition entries.
            return work.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.sessionPosition).ToList();
        }

        protected IEnumerable<ProjectItemData> TestMenuItem(
            IEnumerable<ProjectItemData> items,
            ProjectItemStatusData status)
        {
            // An exact match needs the same item name and a ClientName equal to this proxy's
            // DataName.
            var result =
                items.Where(item => item.ItemName == status.ItemName && item.ClientName == this.Proxy.Details.DataName)
                    .ToList();

            // For idInstance entries, items whose names start with the status name but are not
            // equal to it are appended in the order of the ComponentPaneSite.childHandler
            // comparer, without the client-name check. For example, status "A" keeps "A" and then
            // appends "A1" and "AB".
            if (status.ItemType == ProjectItemType.idInstance)
            {
                List<ProjectItemData> children =
                    items.Where(item => item.ItemName.StartsWith(status.ItemName) && item.ItemName != status.ItemName)
                        .ToList()
                        .OrderBy(item => item.ItemName, ComponentPaneSite.childHandler)
                        .ToList();
                result.AddRange(children);
            }

            return result;
        }
    }
}
