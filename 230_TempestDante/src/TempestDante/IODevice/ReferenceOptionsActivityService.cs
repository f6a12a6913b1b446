/*
 * Abstract base whose explicit settings-builder implementation throws NotSupportedException, so
 * calls through the interface fail unless a subclass re-implements it.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	internal abstract class ReferenceOptionsActivityService : IBuildsDeviceDriversFromSettings
	{
		DanteDeviceDriver IBuildsDeviceDriversFromSettings.BuildDeviceDriverFromSettings(DeviceSettings settings)
		{
			throw new NotSupportedException();
		}
	}
}
