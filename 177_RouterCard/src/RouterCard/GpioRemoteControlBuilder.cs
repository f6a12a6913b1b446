/*
 * Describes the remote control GPIO block: indices start at 1 and the summing count is
 * uint.MaxValue. Exactly one device IO is built for every IoStyle, including Off, unlike the power
 * monitoring builder.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard
{
    internal sealed class GpioRemoteControlBuilder : GpioDeviceIOBuilder
    {
        public GpioRemoteControlBuilder(IEnvironment environment) : base(environment)
        {
        }

        public override Signals Signal
        {
            get { return Signals.gpioRemoteControl; }
        }

        public override ushort StartIndex
        {
            get { return 1; }
        }

        public override uint DeviceSummingCount
        {
            get { return uint.MaxValue; }
        }

        protected override int GetDeviceIOCount(IoStyle ioStyle)
        {
            return 1;
        }
    }    
}
