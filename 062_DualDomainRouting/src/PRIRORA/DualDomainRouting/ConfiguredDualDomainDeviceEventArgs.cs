/*
 * Event data that pairs a Dante device driver, held by the base class, with a dual-domain
 * configuration. The detector raises it when a device is detected or when its configuration
 * changes.
 */
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DualDomainRouting
{
	public class ConfiguredDualDomainDeviceEventArgs : DanteDeviceEventArgs
	{
		private readonly ISpecifiesDualDomainDevice deviceConfiguration;

		public ConfiguredDualDomainDeviceEventArgs(DanteDeviceDriver deviceDriver, ISpecifiesDualDomainDevice deviceConfiguration)
			: base(deviceDriver)
		{
			this.deviceConfiguration = deviceConfiguration;
		}

		public ISpecifiesDualDomainDevice DeviceConfiguration
		{
            get
			{
				return deviceConfiguration;
			}
		}
	}
}
