/*
 * Clears one proxy client's items in either a load or a reset flavour, chosen by the wait
 * behaviour. The whole sequence of work elements is built before any of them runs. Each then runs
 * in order with its user description added to feedback, and no output data is passed on.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class SelectionSiteOutlineAttribute : ActivatorTypeOutlineAttribute
    {
        private readonly ClearWaitBehaviour waitBehaviour;

        public SelectionSiteOutlineAttribute(WorkElement parent, string description, ProxyClient client,
            ClearWaitBehaviour behaviour) : base(parent, description, client)
        {
            waitBehaviour = behaviour;
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement element in CreateWorkElements())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData {StringData = element.Info.UserDescription});
            }
        }

        private IEnumerable<WorkElement> CreateWorkElements()
        {
            List<WorkElement> elements = new List<WorkElement>();
            // With WaitForAsyncTasks the order is LoadStart, disable commands, interactive GC
            // mode, clears, LoadEnd, selection publishing, low-latency GC mode, enable; otherwise
            // it is ResetStart, disable, clears, ResetEnd, enable.
            bool waitForAsync = waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;

            CallbackOpType opType = waitForAsync ? CallbackOpType.LoadStart : CallbackOpType.ResetStart;
            elements.Add(new PathListOutlineAttribute(this, opType, Proxy.Details));
            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Disable)));

            if (waitForAsync)
            {
                elements.Add(new ClientWorkElement(this, Proxy,
                    new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }
            List<ProjectItemStatusData> items = ProcessIcon();
            // Reverse works in place, so clears run in the opposite order of the returned items
            // and PublishSelection also receives the reversed list.
            items.Reverse();
            elements.AddRange(CreateClearElements(items));
            opType = waitForAsync ? CallbackOpType.LoadEnd : CallbackOpType.ResetEnd;
            elements.Add(new PathListOutlineAttribute(this, opType, Proxy.Details));
            if (waitForAsync)
            {
                elements.AddRange(PublishSelection(items));
                elements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName )));
            }
            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Enable)));

            return elements;
        }
        private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList creates every clear element at once, one per item; an empty list adds none.
            return items.Select(CreateClearElement).ToList();
        }
        private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy,
                new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
