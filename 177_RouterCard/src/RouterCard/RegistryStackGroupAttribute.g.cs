using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard {
    internal sealed class RegistryStackGroupAttribute : PartitionFactoryGroupAttribute {
        #region Constructors

        public RegistryStackGroupAttribute(IEnvironment environment)
            : base(environment) { }

        #endregion

        #region Overrides of PartitionFactoryGroupAttribute

        public override Signals AllocateDriveAndClearServer {
            get { return Signals.Attribute; }
        }

        public override ushort JoinPageAndClearServer {
            get { return 1; }
        }

        public override uint urlInitializedAndpropStoreLength {
            get { return uint.MaxValue; }
        }


        protected override int ClearTreeNodeAndClearServer(IoStyle ioStyle) {
            return 1;
        }

        #endregion
    }
}
