/*
 * Abstract base implementing IAppliesOfflineDevicesSettings explicitly. Applying settings for a
 * single offline device throws NotSupportedException, while applying a whole settings collection
 * returns without doing anything. Both members are reachable only through the interface.
 */
using System;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class BuilderContextBuilderType : IAppliesOfflineDevicesSettings
	{
		protected BuilderContextBuilderType()
		{
		}

		ISpecifiesOfflineDevice PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IAppliesOfflineDevicesSettings.ApplySettings(PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.OfflineDeviceSettings offlineDeviceSettings)
		{
			throw new NotSupportedException();
		}

		void PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IAppliesOfflineDevicesSettings.ApplySettings(PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.OfflineDeviceSettingsCollection offlineDeviceSettingsCollection)
		{
		}
	}
}
