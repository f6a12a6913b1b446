/*
 * Sets up the shared MADI builder for a single DB37 connector device IO whose SummingCount is
 * uint.MaxValue; unlike the DB25 variant, it reports one component for every IO style, Undefined
 * included, instead of throwing.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using Signals = PRIRORA.SolraLor.Signals;

namespace RouterCard
{
    internal sealed class Db37DeviceIOBuilder : MadiDeviceIOBuilder
    {
        public Db37DeviceIOBuilder(IEnvironment environment) : base(environment) { }
		public override Signals ConnectorSignals { get { return Signals.DB37; } }
        public override ushort DeviceIOCount { get { return 1; } }
        public override uint SummingCount { get { return uint.MaxValue; } }
        protected override int GetComponentCount(RoutingAssignerArgs.IoStyle ioStyle) {return 1; }
    }
}
