/*
 * Abstract IAppliesOfflineDevicesSettings base in which applying one device's settings throws
 * NotSupportedException, while applying a whole collection does nothing.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using System;

	internal abstract class SolutionActivityService : IAppliesOfflineDevicesSettings
	{
		protected SolutionActivityService()
		{
		}

		ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
		{
			throw new NotSupportedException();
		}

		void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings)
		{
		}
	}
}
