namespace Project
{
    using System;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Puts the client in PassThru mode, safely shuts down each item, waits for each one, then
    /// returns the client to Run mode.
    /// </summary>
    internal class ResourceConverterSymbolSite : ActivatorTokenSymbolSite
    {
        public ResourceConverterSymbolSite(
            WorkElement parent,
            string description,
            ProxyClient proxy)
            : base(
                parent,
                description,
                proxy)
        {
        }

        protected override void DoTheWork()
        {
            // Children run one at a time in list order, and each description is reported once that
            // child has finished.
            foreach (WorkElement childWork in this.CreateWork())
            {
                childWork.Run();

                this.FeedbackData.Add(new WorkElementStringData { StringData = childWork.Info.UserDescription });
            }
        }

        private System.Collections.Generic.IEnumerable<WorkElement> CreateWork()
        {
            var result =
                new System.Collections.Generic.List<WorkElement>
                    {
                        new ClientWorkElement(
                            this,
                            this.Proxy,
                            new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.PassThru))
                    };

            var items = FreeEmulator();
            // Items are shut down in reverse of their listed order.
            items.Reverse();
            // All shutdown requests are issued before any wait, so the items can shut down side by
            // side instead of one after another.
            result.AddRange(this.CreateSafeShutdownWork(items));
            result.AddRange(this.CreateWaitForShutdownWork(items));

            result.Add(
                new ClientWorkElement(
                    this,
                    this.Proxy,
                    new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.Run)));
            return result;
        }

        private System.Collections.Generic.IEnumerable<ClientWorkElement> CreateSafeShutdownWork(System.Collections.Generic.IEnumerable<ProjectItemStatusData> items)
        {
            // ToList builds the elements at once, so both lists are built from the same reversed
            // item order.
            return items.Select(CreateSafeShutdownElement).ToList();
        }

        private System.Collections.Generic.IEnumerable<ClientWorkElement> CreateWaitForShutdownWork(System.Collections.Generic.IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateWaitForShutdownElement).ToList();
        }

        private ClientWorkElement CreateSafeShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(
                this,
                this.Proxy,
                new SafeShutdownWorkRequest(item.ItemName, this.Proxy.Details.TagName));
        }

        private ClientWorkElement CreateWaitForShutdownElement(ProjectItemStatusData item)
        {
            return new ClientWorkElement(
                this,
                this.Proxy,
                new WaitForSafeShutdownCompletionWorkRequest(item.ItemName, this.Proxy.Details.TagName));
        }
    }
}
