/*
 * Driver for devices classified as "ZenleLin SRC". Its behaviour comes from ProcessTree, and it
 * differs from SelectionResolver only in its attribute values, its trace source names and the lack
 * of a diagnostic events builder override.
 */
using System.Diagnostics;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;


namespace ZenleLin.Driver
{
  [ZenleLinDeviceContracts]
  [DeviceClassification("ZenleLin SRC", false)]
  [DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
  internal sealed class NetworkList : ProcessTree
  {
    /// <summary>
    /// Static, so all SRC driver instances log to the same source; the info source below is created
    /// at Information level.
    /// </summary>
    private static readonly SeverityTraceSource TempestTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");
    private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)",SourceLevels.Information);

    public NetworkList(IHostsDevices parent, ushort indexOnParent) : base(parent, indexOnParent) { }
    public override SeverityTraceSource Trace { get { return TempestTraceSource; } }
    public override SeverityTraceSource InfoTrace { get { return InfoTraceSource; } }
  }
}
