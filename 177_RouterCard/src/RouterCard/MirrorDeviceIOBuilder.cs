/*
 * Configures the remote-stream builder for a single mirror device IO in the RourDestMirror signal
 * group, with a summing count of uint.MaxValue.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace RouterCard
{
    sealed class MirrorDeviceIOBuilder : RemoteStreamDeviceIOBuilder
    {
        public MirrorDeviceIOBuilder(IEnvironment environment)
            : base(environment)
        {
        }

        public override Signals SignalGroup
        {
            get { return Signals.RourDestMirror; }
        }

        public override ushort DeviceIOCount
        {
            get { return 1; }
        }

        public override uint DefaultSummingCount
        {
            get { return 0xFFFFFFFF; }
        }

        /// <summary>
        /// Destinations get six channels and sources five. An undefined style raises
        /// InvalidOperationException and any other value raises ArgumentOutOfRangeException, so
        /// building fails for those profiles.
        /// </summary>
        protected override int GetChannelCount(IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.UndefinedIOStyle:
                    throw new System.InvalidOperationException();
                case IoStyle.Destination:
                    return 6;
                case IoStyle.Source:
                    return 5;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
