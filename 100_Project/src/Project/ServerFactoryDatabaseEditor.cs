/*
 * Serves as a base for work elements that act on one proxy client. FreeDevice runs a
 * GetItemsStatus request against the proxy with NoMergeRequests at once and returns the item
 * statuses, dropping Metadata items. JoinToolbox turns such statuses into one
 * WaitForLoadCompletion work element per item. It only returns those elements; the caller decides
 * when to run them.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// This class serves as base class for the work elements that act on a single proxy client
    /// </summary>
    abstract class ServerFactoryDatabaseEditor : WorkElement
    {
        /*
         * Accessible members
         */
        protected ProxyClient Proxy
        {
            get;
            set;
        }

        /*
         * Constructors
         */
        protected ServerFactoryDatabaseEditor(WorkElement parent, string description, ProxyClient pc)
            : base(parent, description)
        {
            this.Proxy = pc;
        }

        /*
         * Helpers
         */
        protected IEnumerable<ClientWorkElement> JoinToolbox(IEnumerable<ProjectItemStatusData> pItems)
        {
            // The elements are built but not run; order follows pItems.
            List<ClientWorkElement> work = new List<ClientWorkElement>();

            foreach (ProjectItemStatusData pd in pItems)
            {
                var w = new WaitForLoadCompletionWorkRequest(pd.ItemName, Proxy.Details.TagName);
                work.Add(new ClientWorkElement(this, Proxy, w));
            }

            return work;
        }

        protected List<ProjectItemStatusData> FreeDevice()
        {
            ClientWorkElement getItemsStatusWorkElement = new ClientWorkElement(this,
                Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));

            // Runs synchronously so its OutputData is filled before the query below.
            getItemsStatusWorkElement.Run();

            // OfType drops other output kinds, and Metadata items are excluded, so neither gets
            // load or wait work.
            return getItemsStatusWorkElement.OutputData.OfType<ProjectItemStatusData>()
                .Where(pIStat => pIStat.ItemType != ProjectItemType.Metadata).ToList();
        }
    }
}
