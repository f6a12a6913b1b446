/*
 * Configures the remote-stream builder for a single device IO in the TrackDestReboot signal group,
 * with a summing count of uint.MaxValue.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace RouterCard
{
    sealed class TrackDestDeviceIOBuilder : RemoteStreamDeviceIOBuilder
    {
        public TrackDestDeviceIOBuilder(IEnvironment environment) : base(environment)
        {
        }

        public override Signals SignalGroup
        {
            get { return Signals.TrackDestReboot; }
        }

        public override ushort DeviceIOCount
        {
            get { return 1; }
        }

        public override uint DefaultSummingCount
        {
            get { return 0xFFFFFFFF; }
        }

        protected override int GetChannelCount(IoStyle ioStyle)
        {
            // Every IO style, including undefined, yields one channel, so unlike the mirror
            // builder this never throws.
            return 1;
        }
    }
}
