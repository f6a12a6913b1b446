using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard {
    internal sealed class BuilderLayoutGroupAttribute : PartitionFactoryGroupAttribute {
        #region Constructors

        public BuilderLayoutGroupAttribute(IEnvironment environment)
            : base(environment) { }

        #endregion

        #region Overrides of PartitionFactoryGroupAttribute

        public override Signals AllocateDriveAndClearServer {
            get { return Signals.Settings; }
        }

        public override ushort JoinPageAndClearServer {
            get { return 1; }
        }

        public override uint urlInitializedAndpropStoreLength {
            get { return uint.MaxValue; }
        }


        protected override int ClearTreeNodeAndClearServer(IoStyle ioStyle) {
            switch (ioStyle) {
            case IoStyle.Undefined:
                throw new InvalidOperationException();
            case IoStyle.MidiInput:
                return 6;
            case IoStyle.MidiOutput:
                return 5;
            default:
                throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
