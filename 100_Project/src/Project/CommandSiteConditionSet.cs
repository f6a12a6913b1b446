using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;


namespace Project
{
    internal class CommandSiteConditionSet : FileSerializerConditionSet
    {
        public CommandSiteConditionSet(WorkElement parent, string description, 
            ProxyClient proxy)
            : base(parent, description, proxy)
        {
        }

        protected override void DoTheWork()
        {
            foreach (var work in BuildWorkElements())
            {
                work.Run();
                FeedbackData.Add(new WorkElementStringData {StringData = work.Info.UserDescription});
            }
        }

        /// <summary>
        /// Sequence: launch mode, a shutdown request for each item, then a wait for each, then
        /// idle.
        /// </summary>
        private IEnumerable<WorkElement> BuildWorkElements()
        {
            var works = new List<WorkElement>
                        {
                            new ClientWorkElement(this, Proxy,
                                                  new CommandModeWorkRequest(
                                                                             Proxy.Details.TagName,
                                                                             CommandMode.Launch))
                        };
            var items = OrderSelection();
            // Items shut down in reverse of their selection order.
            items.Reverse();
            // All shutdown requests go out before any wait, so items can shut down together
            // instead of one after another.
            works.AddRange(CreateShutdownWorks(items));
            works.AddRange(CreateWaitForShutdownWorks(items));
            works.Add(new ClientWorkElement(this, Proxy,
                                        new CommandModeWorkRequest(Proxy.Details.TagName,
                                                                   CommandMode.Idle)));
            return works;
        }

        private IEnumerable<ClientWorkElement> CreateShutdownWorks(
            IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateShutdownWork).ToList();
        }

        private IEnumerable<ClientWorkElement> CreateWaitForShutdownWorks(
            IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateWaitForShutdownWork).ToList();
        }

        private ClientWorkElement CreateShutdownWork(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy,
                                         new SafeShutdownWorkRequest(item.ItemName,
                                                                     Proxy.Details.TagName));
        }

        private ClientWorkElement CreateWaitForShutdownWork(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy,
                                         new WaitForSafeShutdownCompletionWorkRequest(
                                                                                      item
                                                                                          .ItemName,
                                                                                      Proxy.Details
                                                                                           .TagName));
        }
    }
}
