/*
 * Asks one client to shut down each of its non-XML items safely, one item at a time. The item list
 * comes from the inherited ClosePartition and is reversed, so items shut down in the opposite
 * order to the one the status request returned. Each item gets its own SafeShutdownWorkRequest
 * element, and after each one runs, its user description is added to this element's feedback.
 */
using PRIRORA.ProjectLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    internal class DialogInvokerBuilderType : PageScopeBuilderType
    {
        public DialogInvokerBuilderType(WorkElement parent, string name, ProxyClient proxyClient) : base(parent, name, proxyClient)
        {
        }

        protected override void DoTheWork()
        {
            IEnumerable<WorkElement> enumerable = this.CreateShutdownWork();
            foreach (WorkElement element in enumerable)
            {
                element.Run();
                base.FeedbackData.Add(new WorkElementStringData {
                    StringData = element.Info.UserDescription
                });
            }
        }

        private IEnumerable<WorkElement> CreateShutdownWork()
        {
            List<WorkElement> list = new List<WorkElement>();
            List<ProjectItemStatusData> source = base.ClosePartition();
            source.Reverse();
            list.AddRange(this.CreateShutdownElements(source));
            return list;
        }

        private IEnumerable<ClientWorkElement> CreateShutdownElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList creates every element up front, before the loop starts running them.
            return items.Select<ProjectItemStatusData, ClientWorkElement>(new Func<ProjectItemStatusData, ClientWorkElement>(this.CreateShutdownElement)).ToList<ClientWorkElement>();
        }

        private ClientWorkElement CreateShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, "Safe shutdown item " + item.ItemName, this.Proxy, new SafeShutdownWorkRequest(item.ItemName, this.Proxy.Details.TagName));
        }
    }
}
