/*
 * Declares the full-size ZenleLin device driver. Attributes give its classification name and
 * specification figures. The class adds its own trace sources and a diagnostic events builder on
 * top of ZenleLinDeviceDriverBase.
 */
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Diagnostics;

namespace PRIRORA.ZenleLin.Driver;

[ZenleLinDeviceContracts]
[DeviceClassification("ZenleLin", false)]
[DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
internal sealed class ZenleLinDeviceDriver : ZenleLinDeviceDriverBase
{
	internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost)
		: base(host, indexOnHost)
	{
	}

	private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");

	/// <summary>
	/// A separate trace source, created at Information level for informational output.
	/// </summary>
	private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

	public override SeverityTraceSource Trace => trace;

	public override SeverityTraceSource InfoTrace => infoTrace;

	/// <summary>
	/// Unlike ZenleLinSrcDeviceDriver, this driver overrides the diagnostic events hook, returning
	/// a new DiagnosticEventBuilder on each call.
	/// </summary>
	protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
	{
		return new DiagnosticEventBuilder();
	}
}
