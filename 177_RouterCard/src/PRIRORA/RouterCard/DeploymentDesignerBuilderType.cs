/*
 * Supplies MADI settings to the contiguous builder: one component per I/O, a summing count of
 * uint.MaxValue, and six terminals for Source or five for Destination; Origin and any other style
 * throw.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RouterCard
{
    sealed class DeploymentDesignerBuilderType : ControlScopeBuilderType
    {
        public DeploymentDesignerBuilderType(IEnvironment environment)
            : base(environment)
        {
        }

        public override Signals SignalType => Signals.Madi;

        public override ushort ComponentsPerIO => 1;

        public override uint IoSummingCount => uint.MaxValue;

        protected override int GetTerminalCount(IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                // Because Origin is rejected here, BuildDeviceIO fails for Origin profiles before
                // it builds anything.
                case IoStyle.Origin:
                    throw new InvalidOperationException();
                case IoStyle.Source:
                    return 6;
                case IoStyle.Destination:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
