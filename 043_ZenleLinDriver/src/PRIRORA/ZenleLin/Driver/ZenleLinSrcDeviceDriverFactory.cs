/*
 * Creates ZenleLinSrcDeviceDriver instances for a host and index. It reports the classification
 * passed at construction and the SRC driver type as the type it produces.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.ZenleLin.Driver;

internal class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
{
	/// <summary>
	/// Held through the DanteDeviceClassification type, although the constructor takes only a
	/// ZenleLinSrcDeviceClassification.
	/// </summary>
	private readonly DanteDeviceClassification deviceClassification;

	internal ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification classification)
	{
		deviceClassification = classification;
	}

	public override DanteDeviceClassification DeviceClassification => deviceClassification;

	public override Type DeviceType => typeof(ZenleLinSrcDeviceDriver);

	/// <summary>
	/// Builds a new SRC driver on each call, of the same type DeviceType reports.
	/// </summary>
	protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
	{
		return new ZenleLinSrcDeviceDriver(host, indexOnHost);
	}
}
