/*
 * Configures the shared device IO build for input signals: a first builder argument of 1, a
 * summing count of uint.MaxValue, and an IO count chosen per style, 6 for Destination and 5 for
 * Duplex, with Source rejected.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace RouterCard
{
    //------------------------------------------------------------------------------
    internal sealed class IconTableActivityQueue: DriveHelperActivityQueue
    {
        public IconTableActivityQueue( IEnvironment environment ) : base(environment)
        {
        }

        public override Signals HideLineAndFindStore
        {
            get { return Signals.Input; }
        }

        public override ushort NavigateNodeAndFindStore
        {
            get { return 1; }
        }

        public override uint lastPropStoreAndfirstUserData
        {
            get { return uint.MaxValue; }
        }

        protected override int SaveDirectoryAndFindStore(RoutingAssignerArgs.IoStyle  ioStyle)
        {
            // Source throws InvalidOperationException and unknown styles
            // ArgumentOutOfRangeException, so BuildDeviceIO fails for them before anything is
            // built.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Source:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Destination:
                    return 6;
                case RoutingAssignerArgs.IoStyle.Duplex:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    //------------------------------------------------------------------------------
}
