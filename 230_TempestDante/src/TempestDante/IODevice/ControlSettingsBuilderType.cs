/*
 * Abstract base that satisfies IBuildsDeviceDriversFromSettings with an explicit implementation;
 * calling BuildDeviceDriverFromSettings through the interface always throws NotSupportedException,
 * whatever settings are passed.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{

	internal abstract class ControlSettingsBuilderType
		: IBuildsDeviceDriversFromSettings
	{
		protected ControlSettingsBuilderType()
		{
		}

		#region IBuildsDeviceDriversFromSettings implementation

		DanteDeviceDriver IBuildsDeviceDriversFromSettings.BuildDeviceDriverFromSettings
		(
			DeviceSettings parentName
		)
		{
			throw new NotSupportedException();
		}
		#endregion // IBuildsDeviceDriversFromSettings implementation
	}
}
