/*
 * Tears down a Dante device driver: it logs the call, passes the driver to the injected
 * disintegrator, removes it from the global device host and then disposes it. The disintegrator
 * reads the driver's hosts, id and name, so it runs before removal and disposal. MEF shares one
 * instance.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Destruction;

namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// Disposes a Dante device driver.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class ActivityManagerGroupAttribute
  {
    public void AttachConnection(DanteDeviceDriver danteDeviceDriver)
    {
      traceSource.TraceEvent(TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", danteDeviceDriver);

      // Detach first, while the driver is still hosted and not yet disposed, so the disintegration
      // steps can still reach its state.
      deviceDriverDisintegrator.AttachConnection(danteDeviceDriver);

      RemoveFromHost(danteDeviceDriver);
      danteDeviceDriver.Dispose();
    }

    private void RemoveFromHost(DanteDeviceDriver danteDeviceDriver)
    {
      DevicesHost.Instance.HostedDevices.Remove(danteDeviceDriver, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.Dispose);
    }

    #region Construction and Destruction

    [ImportingConstructor]
    ActivityManagerGroupAttribute(SymbolProviderGroupAttribute deviceDriverDisintegrator)
    {
      this.deviceDriverDisintegrator = deviceDriverDisintegrator;
    }

    private readonly SymbolProviderGroupAttribute deviceDriverDisintegrator;

    #endregion Construction and Destruction

    #region TraceSource

    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");
    #endregion

  }
}
