/*
 * Sets up a queued "Save to background" job. Its main work is an ActivatorCollection over the
 * target proxies, and DiskProvider elements labelled as dummy work cover error and cancel
 * recovery.
 */
namespace Project
{
    using System.Threading;

    using PRIRORA.NetworkTypes;

    using PRIRORA.UtilsLib;

    public class BookmarkStack : ControlQueue
    {
        public BookmarkStack(ThreadPriority? priority = null)
            : base("Save to background", Singleton<ClientResolver>.Instance.Server.DisableNode.FindDockingPane(), priority)
        {
            this.UncheckAddin = false;
            this.IncreasePane = true;
            // CreateWorkElements runs before FreeNode, so all three work elements are already
            // assigned when FreeNode is called.
            this.CreateWorkElements();
            this.FreeNode();
        }

        private void CreateWorkElements()
        {
            this.MainWorkElement = new ActivatorCollection(this.JobId, this.Description, this.TargetProxies, this.Priority);

            this.ErrorRecoveryWorkElement = new DiskProvider(this.JobId, "Dummy error recovery work.");

            this.CancelRecoveryWorkElement = new DiskProvider(this.JobId, "Dummy cancel work");
        }
    }
}
