/*
 * Puts one client into load mode, shuts its items down, then returns it to normal mode.
 * CreateWorkElements builds the whole list first: a load-mode command, one safe-shutdown request
 * per item status, one wait-for-completion request per item, then a normal-mode command. DoTheWork
 * runs them one after another and records each element's user description as feedback.
 */
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    internal class ImageEditorDatabaseEditor : ServerFactoryDatabaseEditor
    {
        #region PAPublicInterfaces

        public ImageEditorDatabaseEditor(WorkElement parent, string description, ProxyClient client)
            : base(parent, description, client)
        {
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            // all elements run synchronously with respect to each other
            foreach (WorkElement element in CreateWorkElements())
            {
                // Each element finishes before the next starts, so normal mode is only set after
                // every wait has returned.
                element.Run();

                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }


        private IEnumerable<WorkElement> CreateWorkElements()
        {
            List<WorkElement> elements = new List<WorkElement>
            {
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Load))
            };

            var statusData = FreeDevice();
            statusData.Reverse();

            // Every safe-shutdown request is queued before the first wait. Both lists are built
            // from the same statusData, so the waits follow the same item order.
            elements.AddRange(CreateSafeShutdownElements(statusData));
            elements.AddRange(CreateWaitForShutdownElements(statusData));

            elements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));

            return elements;
        }

        private IEnumerable<ClientWorkElement> CreateSafeShutdownElements(IEnumerable<ProjectItemStatusData> statusData)
        {
            // ToList creates the elements at once rather than lazily when the list is enumerated.
            return statusData.Select(CreateSafeShutdownElement).ToList();
        }

        private IEnumerable<ClientWorkElement> CreateWaitForShutdownElements(IEnumerable<ProjectItemStatusData> statusData)
        {
            return statusData.Select(CreateWaitForShutdownElement).ToList();
        }

        private ClientWorkElement CreateSafeShutdownElement(ProjectItemStatusData status)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(status.ItemName, Proxy.Details.TagName));
        }
        private ClientWorkElement CreateWaitForShutdownElement(ProjectItemStatusData status)
        {
            return new ClientWorkElement(this, Proxy, new WaitForSafeShutdownCompletionWorkRequest(status.ItemName, Proxy.Details.TagName));
        }
        #endregion PAProtectedInterfaces
    }
}
