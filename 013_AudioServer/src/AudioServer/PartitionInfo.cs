using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    /// <summary>
    /// The audio-follow-video block's fire switch ("AFVFire"): a change runs the block's
    /// SelectSelection, which sets the follower faders and starts the auto-off countdown.
    /// </summary>
    class PartitionInfo:BoolGenericFunction {
        private readonly PageLayout _owner;

        private static readonly BoolValueEventArgs outputInitialized = BoolValueEventArgs.False;

        public PartitionInfo (string name, AssignerRegularity address, int port, int tag, PageLayout owner)
            : base (outputInitialized, false) {
            _owner = owner;

            SetFunctions (
               new SwitchGenericAssignerFunction (name, address, port, tag,
                   new[] {"Fire", "AFV Fire"},
                   this),
               new SnapshotStorageGenericStorage (this, owner.AutoSection, null),
               new NoGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            _owner.SelectSelection ();
        }
    }
}
