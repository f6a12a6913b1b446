using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    ///     Command to copy from slave's cache to somewhere else.
    /// </summary>
    public class ActivityEventArgs : ControlQueue
    {
        /// <summary>
        ///     The client to copy data from.
        /// </summary>
        private readonly ImageQueue lastCategory;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActivityEventArgs" /> class.
        /// </summary>
        /// <param name = "source">The client to copy data from.</param>
        /// <param name = "targets">The target clients.</param>
        public ActivityEventArgs(ImageQueue source, List<ImageQueue> targets)
            : base("Copy data from " + source.Details.TagName, targets)
        {
            // The source must be set before ExtractPartition, which passes it to the main work
            // element.
            lastCategory = source;
            UncheckAddin = true;// this is a network operation
            IncreasePane = true; // we want this done, even if we exit client abnormally
            // FreeNode needs all three elements in place, so the elements are built before it is
            // called.
            ExtractPartition();
            FreeNode();
        }

        private void ExtractPartition()
        {
            MainWorkElement = new ToolbarOptions(JobId, Description, lastCategory, TargetProxies);
            ErrorRecoveryWorkElement = new CommandFactory(JobId, "Clear after copy error", TargetProxies,
                                                    TreeNodeEditor.sessionPosition, EmulatorType.sessionPosition);
            CancelRecoveryWorkElement = new DiskProvider(JobId, "Dummy cancel work");
        }
    }
}
