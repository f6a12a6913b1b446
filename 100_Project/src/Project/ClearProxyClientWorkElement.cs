/*
 * Clears each item of one proxy client by building an ordered list of child work elements and
 * running them one at a time, adding each child's user description as feedback. The sequence is: a
 * start callback, busy command mode, optionally interactive GC mode, one clear request per item in
 * reverse of the status order, an end callback, then for the waiting behaviour a wait for load
 * completion and low-latency GC mode, and finally idle command mode. The chosen ClearWaitBehaviour
 * decides which callback pair is used and whether the GC and wait steps are added.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    internal class ClearProxyClientWorkElement : ProxyClientItemsWorkElement
    {
        /// <summary>
        /// Fixed at construction; only WaitForAsyncTasks switches on the ClearStart/ClearEnd
        /// callbacks, the GC mode changes and the load-completion wait.
        /// </summary>
        private readonly ClearWaitBehaviour clearWaitBehaviour;

        public ClearProxyClientWorkElement(WorkElement parent,
            string description,
            ProxyClient client,
            ClearWaitBehaviour waitBehaviour)
            : base(parent,
                description,
                client)
        {
            clearWaitBehaviour = waitBehaviour;
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement element in CreateClearElements())
            {
                // Children run synchronously in list order, so each one starts only after the
                // previous child's Run has returned.
                element.Run();


                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = element.Info.UserDescription
                });
            }
        }

        private IEnumerable<WorkElement> CreateClearElements()
        {
            List<WorkElement> elements = new List<WorkElement>();
            // Only the waiting behaviour uses the clear callbacks and the GC mode switches;
            // otherwise the pre-load clear callbacks are used.
            bool waitForAsyncTasks = clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
            CallbackOpType opType = waitForAsyncTasks ? CallbackOpType.ClearStart : CallbackOpType.PreLoadClearStart;

            elements.Add(new CommandCallbackWorkElement(this, opType, Proxy.Details));

            elements.Add(new ClientWorkElement(this,
                Proxy,
                new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.BusyLoadingOrClearing)));

            //GC settings
            if (waitForAsyncTasks)
            {
                elements.Add(new ClientWorkElement(this,
                    Proxy,
                    new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }

            List<ProjectItemStatusData> items = GetItemsStatus();
            // Items are cleared in the reverse of the order GetItemsStatus gives them; statuses A,
            // B, C produce clear requests for C, B, A.
            items.Reverse();


            elements.AddRange(CreateClearRequests(items));

            opType = waitForAsyncTasks ? CallbackOpType.ClearEnd : CallbackOpType.PreLoadClearEnd;

            elements.Add(new CommandCallbackWorkElement(this, opType, Proxy.Details));

            //GC settings
            if (waitForAsyncTasks)
            {
                // The wait elements come after the ClearEnd callback, so they run only once every
                // clear request has been issued.
                elements.AddRange(CreateWaitForLoadCompletionElements(items));
                elements.Add(new ClientWorkElement(this,
                    Proxy,
                    new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }

            // Idle command mode is always restored last, whichever wait behaviour was chosen.
            elements.Add(new ClientWorkElement(this,
                Proxy,
                new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Idle)));

            return elements;
        }

        private IEnumerable<ClientWorkElement> CreateClearRequests(IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds all the clear elements here at once instead of rebuilding them on each
            // enumeration.
            return items.Select(CreateClearRequest).ToList();
        }

        private ClientWorkElement CreateClearRequest(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this,
                Proxy,
                new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
