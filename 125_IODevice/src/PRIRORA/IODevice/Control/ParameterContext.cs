/*
 * Carries the host and name a ParameterFactory receives when building a DeviceParameter; both are
 * plain settable properties with no checks.
 */
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Control
{
    public class ParameterContext
    {
        private IHostsDeviceParameters host;
        private string name;

        public IHostsDeviceParameters Host
        {
            get => host;
            set => host = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }
    }
}
