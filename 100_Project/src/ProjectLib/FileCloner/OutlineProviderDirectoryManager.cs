/*
 * Shuts down the proxy's project items through a sequence of client requests. The sequence
 * switches to Propose command mode, sends a safe shutdown for each item, waits for each item to
 * finish, then switches back to Nothing mode. The elements run in order, and each one's user
 * description is added to FeedbackData after it runs.
 */
using System.Collections.Generic;
using System.Linq;
using NetworkTypes;

namespace ProjectLib.FileCloner
{
    class OutlineProviderDirectoryManager : XmlFileAttributeDirectoryManager
    {
        public OutlineProviderDirectoryManager(WorkElement parent, string description, ProxyClient proxy)
            : base(parent, description, proxy)
        {
        }

        protected override void DoTheWork()
        {
            // An exception from one element ends the loop, and the elements after it, including
            // the final switch to Nothing mode, do not run.
            foreach (WorkElement element in CreateWorkElements())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> CreateWorkElements()
        {
            var el = new List<WorkElement> { new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Propose)) };
            List<ProjectItemStatusData> itemData = this.FindFile();
            // Both the shutdown requests and the wait requests follow the reverse of FindFile's
            // order.
            itemData.Reverse();
            // Every shutdown is queued before any wait. For items A and B the order is Propose,
            // shutdown B, shutdown A, wait B, wait A, then Nothing.
            el.AddRange(CreateSafeShutdownWork(itemData));
            el.AddRange(CreateWaitForShutdownWork(itemData));
            el.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Nothing)));
            return el;
        }

        private IEnumerable<ClientWorkElement> CreateSafeShutdownWork(IEnumerable<ProjectItemStatusData> itemData)
        {
            return itemData.Select(CreateSafeShutdown).ToList();
        }

        private IEnumerable<ClientWorkElement> CreateWaitForShutdownWork(IEnumerable<ProjectItemStatusData> itemData)
        {
            return itemData.Select(CreateWaitForShutdown).ToList();
        }

        private ClientWorkElement CreateSafeShutdown(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }

        private ClientWorkElement CreateWaitForShutdown(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new WaitForSafeShutdownCompletionWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
