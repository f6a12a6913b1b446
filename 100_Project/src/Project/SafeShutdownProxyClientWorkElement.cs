/*
 * Shuts down one proxy client's items through a fixed sequence of child requests, which DoTheWork
 * runs one at a time. It sets the client to BusyShuttingDown, sends a safe shutdown request for
 * each item, waits for each item's shutdown to complete, and then sets BusyLoadingOrClearing.
 * After each step, that step's user description is added to the feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// The WorkElement responsible for safely shutting down the items of a proxy client.
    /// </summary>
    internal class SafeShutdownProxyClientWorkElement : ProxyClientItemsWorkElement
    {
        public SafeShutdownProxyClientWorkElement(WorkElement parent, string description, ProxyClient proxyClient)
            : base(parent, description, proxyClient)
        {
        }

        protected override void DoTheWork()
        {
            foreach (var element in CreateShutdownElements())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> CreateShutdownElements()
        {
            var result = new List<WorkElement>
            {
                //Request shutdown
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.BusyShuttingDown))
            };

            // The status query runs here, while the list is being built, so it happens before the
            // BusyShuttingDown request above is actually run.
            var unsaved = GetItemsStatus();

            // Items are handled in the reverse of the order the client reported them; for example,
            // items reported as A, B, C are shut down as C, B, A and then waited for in that same
            // order.
            unsaved.Reverse();
            result.AddRange(CreateSafeShutdownElements(unsaved));

            result.AddRange(CreateWaitForShutdownElements(unsaved));

            //Shutdown clients
            result.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.BusyLoadingOrClearing)));

            return result;
        }

        private IEnumerable<ClientWorkElement> CreateSafeShutdownElements(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateSafeShutdownElement).ToList();
        }

        private IEnumerable<ClientWorkElement> CreateWaitForShutdownElements(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateWaitForShutdownElement).ToList();
        }

        private ClientWorkElement CreateSafeShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }

        private ClientWorkElement CreateWaitForShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new WaitForSafeShutdownCompletionWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
