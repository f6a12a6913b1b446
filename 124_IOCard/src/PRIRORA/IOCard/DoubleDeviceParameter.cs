/*
 * Parses text as a double with Double.TryParse in the current culture and hands it to RequestSet;
 * text that cannot be parsed returns false without any request.
 */
using System;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    public abstract class DoubleDeviceParameter : DeviceParameter<double>
    {
        protected DoubleDeviceParameter(IHostsDeviceParameters host) : base(host)
        {
        }

        protected override bool SetValue(string paramValue)
        {
            double newValue;
            return Double.TryParse(paramValue, out newValue) && RequestSet(newValue);
        }
    }
}
