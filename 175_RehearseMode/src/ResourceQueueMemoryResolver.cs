/*
 * Fixed pool of resolvers, one for each index from the minimum to the maximum of
 * AssignerRegularity.r45, created once in the static constructor. Each wraps an
 * EventAssignerControl named "RecordReturnIn" with its index. ViewPartition stores a path and its
 * send/return pair, re-assigns the control and then raises variableToken with the old and new
 * pairs. CheckAddin forwards switch values to the control.
 */
namespace RehearseMode {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using Options = Options.Options;

    internal sealed class ResourceQueueMemoryResolver {
        public const string previousKeywords = "RecordReturnIn";
        /// <summary>
        /// Instances are stored in ascending number order, which slicing by offset depends on.
        /// </summary>
        private static readonly ResourceQueueMemoryResolver[] instances;
        private readonly int number;
        private readonly EventAssignerControl control;
        private readonly object syncRoot = new object();
        private PathId pathId;
        private AssistantAttributeMemoryResolver pathIO;
        static ResourceQueueMemoryResolver() {
            var min = AssignerRegularityHelper.Min(AssignerRegularity.r45);
            // The range is inclusive, so a minimum of 1 and a maximum of 4 give four instances
            // numbered 1 to 4.
            var count = AssignerRegularityHelper.Max(AssignerRegularity.r45) - min + 1;
            instances =
                Enumerable.Range(min, count).Select(index => new ResourceQueueMemoryResolver(index)).ToArray();
        }

        private ResourceQueueMemoryResolver(int index) {
            number = index;
            control = new EventAssignerControl(previousKeywords, AssignerRegularity.r45, DisableRegistry, 0);
            // pathId is still null here, so each control starts assigned to NoFunction.
            UpdateAssignment();
        }

        public static uint ListConnection => (uint) instances.Length;

        public static IEnumerable<ResourceQueueMemoryResolver> RebuildControl => instances;

        public int DisableRegistry => number;
        public AssistantAttributeMemoryResolver PathSendReturnComponentPair {
            get { return pathIO; }
            private set { pathIO = value; }
        }

        public void ViewPartition(PathId path, AssistantAttributeMemoryResolver newPathIO) {
            AddinTableMemoryResolver changeArgs;
            lock (syncRoot) {
                // Only the send/return pair is compared, so a call with an equal pair leaves
                // pathId unchanged even if the path differs.
                if ((PathSendReturnComponentPair != null) && PathSendReturnComponentPair.Equals(newPathIO)) {
                    return;
                }
                this.pathId = path;
                changeArgs = new AddinTableMemoryResolver {OldPathIO = PathSendReturnComponentPair, NewPathIO = newPathIO};
                PathSendReturnComponentPair = newPathIO;
                UpdateAssignment();
            }

            // The event is raised outside the lock, so handlers can call back into this resolver
            // without holding it.
            OnPathIOChanged(changeArgs);
        }

        private void UpdateAssignment() {
            var code = pathId;
            // The option is read on every update, so its value at that moment picks between the
            // path's function and NoFunction.
            if (Options.RecorderRehearseModeDrivesPathInput && (code != null)) {
                var function = code.BuildFunctionId();
                Assigner.TheAssigner.AssignById(control, function, function.Location);
            } else {
                Assigner.TheAssigner.Assign(control, Assigner.TheAssigner.NoFunction);
            }
        }

        public void CheckAddin(SwitchValueEventArgs args) {
            control.Send(args);
        }

        public event EventHandler<AddinTableMemoryResolver> variableToken;

        private void OnPathIOChanged(AddinTableMemoryResolver args) {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            var temp = variableToken;
            temp?.Invoke(this, args);
        }
    }
}
