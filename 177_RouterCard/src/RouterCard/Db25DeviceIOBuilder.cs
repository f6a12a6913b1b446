/*
 * Sets up the shared MADI builder for a single DB25 connector device IO whose SummingCount is
 * uint.MaxValue, with six components when built as a source and five as a destination.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using Signals = PRIRORA.SolraLor.Signals;

namespace RouterCard
{
    internal sealed class Db25DeviceIOBuilder : MadiDeviceIOBuilder
    {
        public Db25DeviceIOBuilder(IEnvironment environment) : base(environment) { }
		public override Signals ConnectorSignals { get { return Signals.DB25; } }
        public override ushort DeviceIOCount { get { return 1; } }
        public override uint SummingCount { get { return uint.MaxValue; } }

        /// <summary>
        /// Undefined throws InvalidOperationException, and any value outside the enum throws
        /// ArgumentOutOfRangeException, so no profile without a real direction reaches the
        /// contiguous builder.
        /// </summary>
        protected override int GetComponentCount(RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Undefined:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Source:
                    return 6;
                case RoutingAssignerArgs.IoStyle.Destination:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
