/*
 * Builds a numbered GPIO collection from an array of boolean device parameters and passes it to
 * the base ApplyStates whenever any parameter reports a new value; the constructor attaches the
 * parameters to the given DeviceIO.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    //IO to speed node input bit conversion

    internal sealed class StoreSiteConditionSet : InputDriverBase
    {
        private readonly DeviceIO m_deviceIO;
        private readonly DeviceParameter<bool>[] m_deviceParameters;

        public StoreSiteConditionSet(DeviceIO deviceIO, DeviceParameter<bool>[] deviceParameters)
            : base(deviceParameters.Length)
        {
            m_deviceIO = deviceIO;
            m_deviceParameters = deviceParameters;

            deviceIO.AttachParameters(deviceParameters.Cast<DeviceParameter>().ToArray());

            foreach (var deviceParameter in m_deviceParameters)
            {
                // A change in any single parameter rebuilds and reapplies the state of every
                // parameter, not just the one that changed.
                deviceParameter.ValueUpdated += OnParameterValueUpdated;
            }
        }

        public DeviceIO ReduceReference => m_deviceIO;
        public override int Index => ReduceReference.NetIO.Index;

        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyStates(GetCurrentStates());
        }

        private GpioCollection GetCurrentStates()
        {
            // The parameter at index i becomes GPIO number i + 1, On when its FormattedValue is
            // true, so three parameters yield GPIOs 1 to 3.
            return new GpioCollection(
                m_deviceParameters.Select(param => param.FormattedValue ? Gpio.State.On : Gpio.State.Off)
                    .Select((state, i) => new Gpio(i + 1, state))
                    .ToList());
        }
    }
}
