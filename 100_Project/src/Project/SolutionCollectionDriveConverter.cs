using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class SolutionCollectionDriveConverter : StreamScopeDriveConverter
    {
        private readonly ClearWaitBehaviour clearWaitBehaviour;

        public SolutionCollectionDriveConverter(WorkElement parentElement, string userDescription, ProxyClient proxy, ClearWaitBehaviour clearWaitBehaviour)
            : base(parentElement, userDescription, proxy)
        {
            this.clearWaitBehaviour = clearWaitBehaviour;
        }

        /// <summary>
        /// Runs each step in order on this thread; the description is only recorded after its step
        /// returns, so a throwing step records nothing.
        /// </summary>
        protected override void DoTheWork()
        {
            foreach (WorkElement workElement in SplitToolbox())
            {
                workElement.Run();
                FeedbackData.Add(new WorkElementStringData { StringData =  workElement.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> SplitToolbox()
        {
            // Build task list
            List<WorkElement> toDo = new List<WorkElement>();
            
            // See if this needs an extra WaitForAsyncTasks
            var isRestore = clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;

            // Construct start callback
            CallbackOpType beginCallbackOp = (isRestore ? CallbackOpType.BeginRestore : CallbackOpType.BeginLoad);
            toDo.Add(new ViewStreamDriveConverter(this, beginCallbackOp, Proxy.Details));

            // Insert proxy command mode change at the start of the pre-processing
            toDo.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Edit)));

            if (isRestore)
            {
                // Switch applications to interactive GC mode for preprocessing
                toDo.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
            }

            // Reversed so items are cleared in the opposite order to the partition; the restore
            // steps below reuse the same reversed list.
            List<ProjectItemStatusData> clientUnloadItemData = JoinPartition();
            clientUnloadItemData.Reverse();

            // Pre-process all items
            toDo.AddRange(ConstructClientWorkElements(clientUnloadItemData));

            // Construct post-preprocess callback
            CallbackOpType postPreprocessCallbackOp = (isRestore ? CallbackOpType.RestoreUpdatePreprocessed : CallbackOpType.LoadUpdatePreprocessed);
            toDo.Add(new ViewStreamDriveConverter(this, postPreprocessCallbackOp, Proxy.Details));

            // Conditionally restore client back to previous loaded state
            if (isRestore)
            {
                toDo.AddRange(ExtractVector(clientUnloadItemData));

                // Restore applications to low-latency
                toDo.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            }

            // Insert proxy command mode change at the end of the preprocessing, after everything is done
            toDo.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));

            return toDo;
        }

        /// <summary>
        /// ToList builds all elements at once, so they exist before any of them runs.
        /// </summary>
        private IEnumerable<ClientWorkElement> ConstructClientWorkElements(IEnumerable<ProjectItemStatusData> projectChunk)
        {
            return projectChunk.Select(CloneAction).ToList();
        }

        private ClientWorkElement CloneAction(ProjectItemStatusData element)
        {
            return new ClientWorkElement(this, Proxy,
                new ClearWorkRequest(element.ItemName, Proxy.Details.TagName));
        }
    }
}
