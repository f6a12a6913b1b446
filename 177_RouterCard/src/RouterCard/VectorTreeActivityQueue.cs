/*
 * Configures the shared device IO build for output signals: a first builder argument of 1, a
 * summing count of uint.MaxValue, and an IO count of 1.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace RouterCard
{
    //------------------------------------------------------------------------------
    internal sealed class VectorTreeActivityQueue: DriveHelperActivityQueue
    {
        public VectorTreeActivityQueue(IEnvironment environment) : base(environment)
        {
        }

        public override Signals HideLineAndFindStore
        {
            get { return Signals.Output; }
        }

        public override ushort NavigateNodeAndFindStore
        {
            get { return 1; }
        }

        public override uint lastPropStoreAndfirstUserData
        {
            get { return uint.MaxValue; }
        }

        protected override int SaveDirectoryAndFindStore(RoutingAssignerArgs.IoStyle ioStyle)
        {
            // The count is 1 for every style, including Source; unlike the input variant, no style
            // is rejected here.
            return 1;
        }
    }
    //------------------------------------------------------------------------------
}
