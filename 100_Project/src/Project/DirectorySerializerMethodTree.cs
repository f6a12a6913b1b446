/*
 * Runs a fixed sequence of client work elements against one proxy client and records each one's
 * user description as feedback. A Prepare command goes first, then one safe-shutdown request for
 * each item status from UpdateToolbar, then one wait-for-completion request for each of those
 * items, and finally a Run command. Each element runs to the end before the next begins, so every
 * shutdown request is issued before the first completion wait.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    class DirectorySerializerMethodTree : StoreLayoutMethodTree
    {
        public DirectorySerializerMethodTree(WorkElement owner, string dataString, ProxyClient channel)
                    : base(owner, dataString, channel)
        {
        }

        protected override void DoTheWork()
        {
            // The whole list is built before anything runs, so it is fixed by the item statuses
            // known at this point.
            var workList = AddDirectory();
            foreach (var work in workList)
            {
                work.Run();
                // Feedback is added only after Run returns, so an element that throws adds no
                // entry and stops the rest of the list.
                FeedbackData.Add(new WorkElementStringData { StringData = work.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> AddDirectory()
        {
            var result = new List<WorkElement>
            {
                new ClientWorkElement(this, Proxy,
                    new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Prepare))
            };

            // The same calls sequence feeds both the shutdown group and the wait group, so
            // completions are awaited in the order the shutdowns were sent.
            var calls = UpdateToolbar();
            calls.Reverse();

            result.AddRange(CopyDeployment(calls));
            result.AddRange(CleanMemory(calls));

            result.Add(new ClientWorkElement(this, Proxy,
                    new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Run)));

            return result;
        }

        private IEnumerable<ClientWorkElement> CopyDeployment(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds the elements at once, so each request is created exactly once, in item
            // order.
            return items.Select(PublishPartition).ToList();
        }

        private IEnumerable<ClientWorkElement> CleanMemory(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(RegisterActivity).ToList();
        }

        private ClientWorkElement PublishPartition(ProjectItemStatusData item)
        {
            return
                new ClientWorkElement
                    (this, Proxy,
                     new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }

        private ClientWorkElement RegisterActivity(ProjectItemStatusData item)
        {
            return
                new ClientWorkElement
                    (this, Proxy,
                     new WaitForSafeShutdownCompletionWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
