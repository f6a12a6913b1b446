/*
 * Keeps a fixed set of editors, one for each index in the inclusive range that
 * AssignerRegularityHelper gives for ZoomInOutController_Normal, and each editor owns an
 * EventAssignerControl. DisconnectToolbox records a new path and paired IO under a lock and
 * reassigns the control. It then raises querySet with the old and new IO once the lock is
 * released. UpdateAssignment binds the control to the path's function only when the rehearse
 * option is on and a path is set, and to NoFunction otherwise. ProcessDrive forwards switch events
 * straight to the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.RehearseMode;


namespace RehearseMode {
    sealed internal class ImageSerializerDatabaseEditor {
        static ImageSerializerDatabaseEditor() {
            var min =
                   AssignerRegularityHelper.Min(AssignerRegularity.ZoomInOutController_Normal);
            // The range is inclusive, so a Min of 1 and a Max of 4 gives 4 - 1 + 1 = 4 editors
            // with indices 1 to 4.
            var count =
                   AssignerRegularityHelper.Max(AssignerRegularity.ZoomInOutController_Normal)
                 - min
                 + 1;
            Instances = Enumerable.Range(min, count)
                                  .Select(index => new ImageSerializerDatabaseEditor(index))
                                  .ToArray();
        }



        public static uint TestEmulator => (uint) Instances.Length;

        public static IEnumerable<ImageSerializerDatabaseEditor> ExtractBuilder => Instances;

        /// <summary>
        /// The regularity index this editor was built for, which is also handed to its control.
        /// </summary>
        public int CloneQueue => index;

        public PairedIO PathSendReturnComponentPair {
            get; private set;
        }

        public const string outputID = "RecordReturnIn";

        public event EventHandler<PathIOChangeEventArgs> querySet;

        private readonly object syncRoot = new object();

        private static readonly ImageSerializerDatabaseEditor[] Instances;
        private readonly int                                    index;
        private readonly EventAssignerControl                   control;
        private          PathId                                 pathId;

        private ImageSerializerDatabaseEditor(int index) {
            this.index   = index;
            this.control = new EventAssignerControl(outputID,
                                                    AssignerRegularity
                                                   .
                                                   ZoomInOutController_Normal,
                                                    CloneQueue,
                                                    0);

            // No path has been set at this point, so this first call always assigns NoFunction.
            UpdateAssignment();
        }



        public void DisconnectToolbox(PathId pathId, PairedIO pathIO) {
            PathIOChangeEventArgs args;

            lock (this.syncRoot) {
                // An equal pair leaves the path, the assignment and the event untouched. When no
                // pair is stored yet, any pathIO goes through, even a null one.
                if (this.PathSendReturnComponentPair != null
                 && this.PathSendReturnComponentPair.Equals(pathIO))
                    return;

                this.pathId = pathId;

                args = new PathIOChangeEventArgs {
                       OldPathIO = this.PathSendReturnComponentPair,
                       NewPathIO = pathIO
                };

                this.PathSendReturnComponentPair = pathIO;
                UpdateAssignment();
            }

            // Raised after the lock is released, so handlers run without holding syncRoot.
            RaisePathChanged(args);
        }



        private void UpdateAssignment() {
            if (Options.Options.RecorderRehearseModeDrivesPathInput && this.pathId != null) {
                var functionId = this.pathId.BuildFunctionId();

                Assigner.TheAssigner.AssignById(this.control, functionId,
                                                functionId.Location);
            } else
                Assigner.TheAssigner.Assign(this.control, Assigner.TheAssigner.NoFunction);
        }



        public void ProcessDrive(SwitchValueEventArgs args) => this.control.Send(args);



        private void RaisePathChanged(PathIOChangeEventArgs args) {
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // the check and the call.
            var handler = this.querySet;
            handler?.Invoke(this, args);
        }
    }
}
