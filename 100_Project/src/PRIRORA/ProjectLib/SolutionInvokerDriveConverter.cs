using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Copies the project items of one client to another: the destination is cleared, each item
    /// the source holds (temporary indexed items aside) is saved from it as copy data, and the
    /// saved items are loaded into the destination in the same order, bracketed by the command
    /// modes and callbacks of a save on the source and a load on the destination.
    /// </summary>
    public class SolutionInvokerDriveConverter : WorkElement
    {
        private readonly ProxyClient sourceClient;
        private readonly ProxyClient destClient;

        public SolutionInvokerDriveConverter(int jobId, string description, ProxyClient sourceClient, ProxyClient destClient)
            : base(jobId, description)
        {
            this.sourceClient = sourceClient;
            this.destClient = destClient;
        }

        protected override void DoTheWork()
        {
            new ClearProxyClientWorkElement(this, "Clear " + destClient.Details.TagName, destClient, ClearWaitBehaviour.WaitForAsyncTasks).Run();

            List<SaveableBinaryItemData> saved = SaveSourceItems();

            Run(new CommandCallbackWorkElement(this, CallbackOpType.LoadStart, destClient.Details));
            Run(new ClientWorkElement(this, destClient, new CommandModeWorkRequest(destClient.Details.TagName, CommandMode.BusyLoadingOrClearing)));
            foreach (SaveableBinaryItemData item in saved)
            {
                var load = new ClientWorkElement(this, destClient, new LoadWorkRequest(destClient.Details.TagName, item.ItemName));
                load.InputData.Add(item);
                Run(load);
            }
            foreach (SaveableBinaryItemData item in saved)
            {
                Run(new ClientWorkElement(this, destClient, new WaitForLoadCompletionWorkRequest(item.ItemName, destClient.Details.TagName)));
            }
            Run(new CommandCallbackWorkElement(this, CallbackOpType.LoadEnd, destClient.Details));
            Run(new ClientWorkElement(this, destClient, new CommandModeWorkRequest(destClient.Details.TagName, CommandMode.Idle)));
        }

        private List<SaveableBinaryItemData> SaveSourceItems()
        {
            var status = new ClientWorkElement(this, sourceClient, new GetItemsStatusWorkRequest(sourceClient.Details.TagName, ItemsGetMode.NoMergeRequests));
            status.Run();
            List<string> itemNames = status.OutputData.OfType<ProjectItemStatusData>()
                .Where(item => item.ItemType != ProjectItemType.TemporaryIndexed)
                .Select(item => item.ItemName)
                .ToList();

            var saved = new List<SaveableBinaryItemData>();
            Run(new CommandCallbackWorkElement(this, CallbackOpType.SaveStart, sourceClient.Details));
            Run(new ClientWorkElement(this, sourceClient, new CommandModeWorkRequest(sourceClient.Details.TagName, CommandMode.BusySaving)));
            foreach (string itemName in itemNames)
            {
                var save = new ClientWorkElement(this, sourceClient, new SaveWorkRequest(itemName, sourceClient.Details.TagName, SaveRequestDataMode.CopyData));
                save.Run();
                saved.AddRange(save.OutputData.OfType<SaveableBinaryItemData>());
            }
            Run(new CommandCallbackWorkElement(this, CallbackOpType.SaveEnd, sourceClient.Details));
            Run(new ClientWorkElement(this, sourceClient, new CommandModeWorkRequest(sourceClient.Details.TagName, CommandMode.Idle)));
            return saved;
        }

        private void Run(WorkElement element)
        {
            element.Run();
            FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
        }
    }
}
