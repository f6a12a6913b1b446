/*
 * Turns a collection of numbered GPIO states into set requests on an array of boolean device
 * parameters, which the constructor attaches to the given DeviceIO; each GPIO's 1-based number
 * picks the 0-based parameter it drives.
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
    //Speed node bit to IO conversion

    internal sealed class CommandResolverConditionSet : OutputDriverBase
    {
        private readonly DeviceIO m_deviceIO;
        private readonly DeviceParameter<bool>[] m_deviceParameters;

        public CommandResolverConditionSet(DeviceIO deviceIO, DeviceParameter<bool>[] deviceParameters)
            : base(deviceParameters.Length)
        {
            m_deviceIO = deviceIO;
            m_deviceParameters = deviceParameters;

            deviceIO.AttachParameters(deviceParameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO ReduceReference => m_deviceIO;
        public override int Index => ReduceReference.NetIO.Index;

        protected override void UpdateHardware()
        {
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based, so GPIO 1 drives parameter 0; null entries are
                // filtered out, and numbers outside 1 to Length, such as 0, are skipped.
                var i = gpio.Number - 1;
                if (i >= 0 && i < m_deviceParameters.Length)
                {
                    m_deviceParameters[i].RequestSet(gpio.Status == Gpio.State.On);
                }
            }
        }
    }
}
