/*
 * Describes the system power monitoring GPIO block: indices start at 1 and the summing count is
 * uint.MaxValue. There are 6 device IOs for Out and 5 for In. Off throws InvalidOperationException
 * and any other style throws ArgumentOutOfRangeException, so building for those styles fails.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard
{
    internal sealed class GpioPowerMonitoringBuilder : GpioDeviceIOBuilder
    {
        public GpioPowerMonitoringBuilder(IEnvironment environment)
            : base(environment)
        {
        }

        public override Signals Signal
        {
            get { return Signals.gpioSystemPowerMonitoring; }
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
            switch (ioStyle)
            {
                case IoStyle.Off:
                    throw new InvalidOperationException();
                case IoStyle.Out:
                    return 6;
                case IoStyle.In:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
