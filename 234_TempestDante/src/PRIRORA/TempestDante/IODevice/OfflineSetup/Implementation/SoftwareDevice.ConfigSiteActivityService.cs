/*
 * Abstract IDeviceLink base whose explicitly implemented Contract, ResolutionData and LinkSettings
 * getters all throw NotSupportedException, so subclasses supply only HasEverResolved.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using System;
	using NetworkTypes.IODevice;

	internal abstract class ConfigSiteActivityService : IDeviceLink
	{
		DeviceLinkingContract IDeviceLink.Contract
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public abstract bool HasEverResolved { get; }

		DeviceResolutionData IDeviceLink.ResolutionData
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		DeviceSettings IDeviceLink.LinkSettings
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}
