/*
 * Driver for devices classified as "ZenleLin", built by DeploymentResolver. Its behaviour is
 * inherited from ProcessTree, with its own trace sources and larger specification figures than the
 * SRC driver. Unlike NetworkList, it supplies a diagnostic events builder, so only this model gets
 * DiagnosticEvent entries built by ToolboxConverter.
 */
using System.Diagnostics;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;


namespace ZenleLin.Driver
{
  [ZenleLinDeviceContracts]
  [DeviceClassification("ZenleLin", false)]
  [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
  internal sealed class SelectionResolver : ProcessTree
  {
    /// <summary>
    /// Static sources, shared by every instance of this driver and named apart from NetworkList's.
    /// </summary>
    private static readonly SeverityTraceSource TempestTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
    private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)",SourceLevels.Information);
    
    internal SelectionResolver(IHostsDevices parent, ushort indexOnParent) : base(parent, indexOnParent) {}

    public override SeverityTraceSource Trace { get { return TempestTraceSource; } }
    
    public override SeverityTraceSource InfoTrace { get { return InfoTraceSource; } }

    /// <summary>
    /// A new builder is returned on each call.
    /// </summary>
    protected override DeviceIOBuilder GetDiagnosticEventsBuilder() { return new ToolboxConverter(); }
  }
}
