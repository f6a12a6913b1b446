/*
 * Sends one safe-shutdown request to the proxy client for each item from OpenPage, in reverse of
 * the order OpenPage returns them. Each request runs as its own ClientWorkElement, one after
 * another. After each run, the child's user description is added to FeedbackData.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class PluginResolverMemoryResolver : ActivatorListMemoryResolver
    {
        public PluginResolverMemoryResolver(WorkElement work, string path, ProxyClient client)
            : base(work, path, client)
        {
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement child in ProcessPartition())
            {
                child.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = child.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> ProcessPartition()
        {
            List<WorkElement> children = new List<WorkElement>();
            List<ProjectItemStatusData> data = OpenPage();
            // The reversal makes the last listed item get the first request.
            data.Reverse();

            children.AddRange(MakeSaveActivators(data));
            return children;
        }

        private IEnumerable<ClientWorkElement> MakeSaveActivators(IEnumerable<ProjectItemStatusData> data)
        {
            // ToList creates every child element before any of them runs.
            return data.Select(MakeSafeShutdownActivator).ToList();
        }

        private ClientWorkElement MakeSafeShutdownActivator(ProjectItemStatusData itemData)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(itemData.ItemName, Proxy.Details.TagName));
        }
    }
}
