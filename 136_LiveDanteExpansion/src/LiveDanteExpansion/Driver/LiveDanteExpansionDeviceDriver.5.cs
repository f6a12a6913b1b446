/*
 * Declares the sealed Dante driver class that the attributes tag with a device specification and
 * the "Live Dante Expansion" classification. It supplies its own pair of static trace sources and
 * completes setup in its constructor.
 */
#region

using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace LiveDanteExpansion.Driver
{
  [DeviceSpecification(64, 64, 0, 0, 0, 0)]
  [DeviceClassification("Live Dante Expansion", false)]
  internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
  {
    #region Public Interface

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");

    /// <summary>
    /// Unlike trace, this source is created with SourceLevels.Information, so it has its own
    /// explicit level.
    /// </summary>
    private static readonly SeverityTraceSource infoTrace =
      new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);

    /// <summary>
    /// Returns a static instance, so every driver object shares one trace source.
    /// </summary>
    public override SeverityTraceSource Trace
    {
      get { return trace; }
    }

    public override SeverityTraceSource InfoTrace
    {
      get { return infoTrace; }
    }

    #endregion

    public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost)
      : base(host, indexOnHost)
    {
      // The base constructor has already run at this point, because the constructor initializer
      // executes before this body.
      FinishInit();
    }
  }
}
