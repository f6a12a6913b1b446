using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.ProjectCallback;

namespace Project
{
    // Some common code used by WorkElements that sends a work request to a client for some or all project items
    internal abstract class XmlFileAttributeDirectoryManager : WorkElement
    {
        private ProxyClient proxy;

        protected ProxyClient Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        protected XmlFileAttributeDirectoryManager(WorkElement parent, string description, ProxyClient proxy)
            : base(parent, description)
        {
            Proxy = proxy;
        }

        // Add work elements that wait for the asynchronous load of each item to complete
        protected IEnumerable<ClientWorkElement> DetachFile(IEnumerable<ProjectItemStatusData> items)
        {
            var asyncLoadMenu = new List<ClientWorkElement>();

            foreach (var item in items)
            {
                var workRequest = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);

                asyncLoadMenu.Add(new ClientWorkElement(this, Proxy, workRequest));
            }

            return asyncLoadMenu;
        }

        // Get a list of all project items that are loadable
        protected List<ProjectItemStatusData> FindFile()
        {
            // This runs right away, so each call makes a fresh request to the client.
            var we = new ClientWorkElement(this, Proxy,
                new GetItemsStatusWorkRequest(Proxy.Details.TagName,
                    ItemsGetMode.NoMergeRequests));
            we.Run();

            // Master items are left out, so they are never loaded or waited on.
            return we.OutputData.OfType<ProjectItemStatusData>().Where(o => o.ItemType != ProjectItemType.Master).ToList();
        }
    }
}
