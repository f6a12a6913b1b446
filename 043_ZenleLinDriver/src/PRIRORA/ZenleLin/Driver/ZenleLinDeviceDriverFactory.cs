/*
 * Creates ZenleLinDeviceDriver instances for a given host and index. It reports the classification
 * passed at construction and the driver type it produces.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.ZenleLin.Driver;

internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
{
	/// <summary>
	/// Held through the DanteDeviceClassification type, although the constructor accepts only a
	/// ZenleLinDeviceClassification.
	/// </summary>
	private readonly DanteDeviceClassification deviceClassification;

	internal ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification)
	{
		deviceClassification = classification;
	}

	public override DanteDeviceClassification DeviceClassification => deviceClassification;

	public override Type DeviceType => typeof(ZenleLinDeviceDriver);

	/// <summary>
	/// Builds a new driver on each call. The type built here matches the one reported by
	/// DeviceType.
	/// </summary>
	protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
	{
		return new ZenleLinDeviceDriver(host, indexOnHost);
	}
}
