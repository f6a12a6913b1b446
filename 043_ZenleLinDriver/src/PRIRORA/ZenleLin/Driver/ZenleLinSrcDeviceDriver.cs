/*
 * Declares the SRC variant of the ZenleLin driver. It has its own classification name, a
 * specification whose first two figures are 256 rather than 512, and its own trace sources. It
 * adds nothing else over ZenleLinDeviceDriverBase and keeps the inherited diagnostic events
 * builder.
 */
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Diagnostics;

namespace PRIRORA.ZenleLin.Driver;

[ZenleLinDeviceContracts]
[DeviceClassification("ZenleLin SRC", false)]
[DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
internal sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase
{
	/// <summary>
	/// Public, unlike the internal constructor of ZenleLinDeviceDriver.
	/// </summary>
	public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost)
		: base(host, indexOnHost)
	{
	}

	private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");

	/// <summary>
	/// A separate trace source, created at Information level for informational output.
	/// </summary>
	private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

	public override SeverityTraceSource Trace => trace;

	public override SeverityTraceSource InfoTrace => infoTrace;
}
