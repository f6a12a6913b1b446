/*
 * Builds an ordered list of work elements that clear one proxy client, then runs them one after
 * another and records each element's user description as feedback. The per-item clear requests sit
 * between a start callback and an end callback. The command mode is set to CreateOnly before the
 * clears and to CreateAndRun after them. When the wait behaviour is WaitForAsyncTasks, the
 * sequence also switches the GC mode to interactive before the clears and back to low latency
 * after them, and adds the QuoteTreeNode elements. The items come from UpdateToolbar.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

using PRIRORA.TempestUtils;

namespace Project
{
  internal class ConditionQueueMethodTree : StoreLayoutMethodTree
  {
        private readonly ClearWaitBehaviour waitBehaviour;

        public ConditionQueueMethodTree(WorkElement parent, string description, ProxyClient client, ClearWaitBehaviour waitBehaviour)
          : base(parent, description, client)
        {
            this.waitBehaviour = waitBehaviour;
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement el in CreateClearElements())
            {
                // Elements run in list order, so the order built in CreateClearElements is the
                // execution order.
                el.Run();
                this.FeedbackData.Add((WorkElementData)new WorkElementStringData()
                {
                    StringData = el.Info.UserDescription
                });
            }
        }

      private IEnumerable<WorkElement> CreateClearElements()
        {
            List<WorkElement> el = new List<WorkElement>();
            // This flag is true only for WaitForAsyncTasks; every other behaviour takes the plain
            // ClearStart and ClearEnd path with no GC mode switches.
            bool ch = this.waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            CallbackOpType p = ch ? CallbackOpType.ClearStartAsyncWait : CallbackOpType.ClearStart;
            el.Add((WorkElement)new StreamTreeMethodTree(this, p, this.Proxy.Details, new System.Threading.ThreadPriority?()));
            el.Add((WorkElement)new ClientWorkElement(this, this.Proxy, (IWorkRequest)new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.CreateOnly)));
            if (ch)
            {
                el.Add((WorkElement)new ClientWorkElement(this, this.Proxy, (IWorkRequest)new SetInteractiveGcModeWorkRequest(this.Proxy.Details.TagName)));
            }
            List<ProjectItemStatusData> bg = UpdateToolbar();
            // Items are cleared in the reverse of the order UpdateToolbar returns them, so [a, b,
            // c] yields clear requests for c, then b, then a.
            bg.Reverse();
            el.AddRange(this.CreateClearRequests(bg));
            CallbackOpType p1 = ch ? CallbackOpType.ClearEndAsyncWait : CallbackOpType.ClearEnd;
            el.Add((WorkElement)new StreamTreeMethodTree(this, p1, this.Proxy.Details, new System.Threading.ThreadPriority?()));
            if (ch)
            {
                // This reuses the same reversed list, so these elements follow the reversed item
                // order as well.
                el.AddRange(this.QuoteTreeNode(bg));
                el.Add((WorkElement)new ClientWorkElement(this, this.Proxy, (IWorkRequest)new SetLowLatencyGcModeWorkRequest(this.Proxy.Details.TagName)));
            }
            el.Add((WorkElement)new ClientWorkElement(this, this.Proxy, (IWorkRequest)new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.CreateAndRun)));
            return el;
        }

        private IEnumerable<ClientWorkElement> CreateClearRequests(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select<ProjectItemStatusData, ClientWorkElement>(new System.Func<ProjectItemStatusData, ClientWorkElement>(this.CreateClearRequest)).ToList<ClientWorkElement>();
        }

        private ClientWorkElement CreateClearRequest(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, this.Proxy, (IWorkRequest)new ClearWorkRequest(item.ItemName, this.Proxy.Details.TagName));
        }
    }
}
