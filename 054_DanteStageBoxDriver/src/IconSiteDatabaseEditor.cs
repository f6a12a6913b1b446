using System;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver {
  /// <summary>
  /// Provides device construction services and classification / type reporting for
  /// device drivers targeting a particular Dante device type.
  /// </summary>
  internal abstract class IconSiteDatabaseEditor<T0> : DeviceDriverFactory {
    /// <summary>
    /// The Dante device classification.
    /// </summary>
    private readonly DanteDeviceClassification classification;

    /// <summary>
    /// Creates the device driver from the device driver construction arguments.
    /// </summary>
    /// <param name="args">The driver construction arguments.</param>
    /// <returns>The newly created device driver.</returns>
    protected abstract PRIRORA.IODevice.DeviceDriverBase ExtractControl(DeviceDriverConstructionArgs args);

    /// <summary>
    /// Initializes a new instance with the given device classification.
    /// </summary>
    /// <param name="classification">The device classification.</param>
    protected IconSiteDatabaseEditor(DanteDeviceClassification classification) {
      // Stored once here and returned unchanged by DeviceClassification, so each subclass keeps
      // the classification it passed in when it was built.
      this.classification = classification;
    }

    /// <summary>
    /// Gets the Dante device classification.
    /// </summary>
    public sealed override DanteDeviceClassification DeviceClassification => classification;

    /// <summary>
    /// Gets the CLR type of a device.
    /// </summary>
    public sealed override Type DeviceType => typeof(T0);

    /// <summary>
    /// Creates a device instance.
    /// </summary>
    /// <param name="host">The device host.</param>
    /// <param name="indexOnHost">The index of the device on the given device host.</param>
    /// <returns>A device driver instance.</returns>
    sealed protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) =>
      ExtractControl(new DeviceDriverConstructionArgs(host, indexOnHost));
  }
}
