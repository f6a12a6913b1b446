using System;
using System.Diagnostics;
using SolteRen;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.MixedFormatStageBox.Driver.Construction;

namespace PRIRORA.D64.Driver {
  /// <summary>
  /// A Dante device driver for a device with variable formats of I/O.
  /// </summary>
  [DeviceClassification("D64", false)]
  [DeviceSpecification(0x00, 0x00, new ushort[] { }, lineOnlyInputsHaveGain: false, gpiInputCount: 0x0, gpiOutputCount: 0x0,
    gposHaveOwnership: true, rensaviaInputCount: 64, rensaviaOutputCount: 64,
    temperatureSensorCount: 1, psuCount: 2, fanCount: 0,
    ImplementsRenraTroProtocol = true)]
  [DeviceContracts]
  public sealed class DeviceDriver : MixedFormatStageBox.Driver.DeviceDriver {
    
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("D64.Driver.DeviceDriver");  
    private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("D64.Driver.DeviceDriver(info)", SourceLevels.Information);

    /// <summary>
    /// Gets the source for trace messages relating to this object.
    /// </summary>
    public override SeverityTraceSource Trace {
      get {
        return trace;
      }
    }
    /// <summary>
    /// Gets the source for informative messages relating to this object.
    /// </summary>
    public override SeverityTraceSource InfoTrace {
      get {
        return infoTrace;
      }
    }
    /// <summary>
    /// Gets whether overheating of this device is announced; it never is.
    /// </summary>
    public override Boolean ShouldAnnounceOverheating 
    {
      get
        { return false; }
    }
    /// <summary>
    /// Updates the routing/device channel mapping as necessary when the os device has come online.
    /// </summary>
    protected override void HandleIsOnlineChanged() {
      // The base handler runs first so the online state it records is current before the mapping
      // is rebuilt from it.
      base.HandleIsOnlineChanged();
      // Rebuilt on every change of the online flag, including going offline, since the override
      // does not test the new state.
      base.RefreshRoutingDeviceChannelMapping();
    }
    /// <summary>
    /// Updates the routing/device channel mapping when the sample rate has changed.
    /// </summary>
     protected override void HandleSampleRateChanged() {
      // The base handler runs first so the mapping is rebuilt against the new sample rate rather
      // than the old one.
      base.HandleSampleRateChanged();
      base.RefreshRoutingDeviceChannelMapping();
    }
    // Builds one driver per hosted device; the classification passed in decides which model ids
    // reach it.
    internal sealed class Factory : DriverFactory<DeviceDriver> {
      internal Factory(DeviceClassification classification)
        : base(classification) {
      }
      protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost) {
        return new DeviceDriver(host, indexOnHost);
      }
    }
    // Nothing beyond the base construction is done here; all state belongs to the mixed-format
    // base driver.
    public DeviceDriver(IHostsDevices host, UInt16 indexOnHost) : base(host, indexOnHost) {
		}    
  }

  public static class DriverComposer {
    public static void ComposeDriver() {
      // Must run before device discovery, or devices with this model id find no registered
      // factory.
      GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(
        new DeviceDriver.Factory(new DeviceClassification()));
    }
  }
}
