/*
 * Shuts down one proxy client's items in the reverse of the order ProcessMethod lists them. Each
 * item gets its own ClientWorkElement carrying a SafeShutdownWorkRequest. The elements run one
 * after another, and each one's user description is added to FeedbackData after it runs.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class QueueHelperGroupAttribute : FunctionManagerGroupAttribute
    {
        public QueueHelperGroupAttribute(WorkElement parent, string description, ProxyClient proxy) : base(parent, description, proxy)
        {
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement work in CreateShutdownWork())
            {
                work.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = work.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> CreateShutdownWork()
        {
            List<WorkElement> work = new List<WorkElement>();
            List<ProjectItemStatusData> items = ProcessMethod();
            // Reversing makes the last listed item shut down first: items A, B, C shut down as C,
            // B, A.
            items.Reverse();
            work.AddRange(CreateShutdownElements(items));
            return work;
        }

        private IEnumerable<ClientWorkElement> CreateShutdownElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds every shutdown element before any of them runs.
            return items.Select(CreateShutdownElement).ToList();
        }

        private ClientWorkElement CreateShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
