/*
 * Base for stage box driver factories: it reports the classification given at construction and T
 * as the device type, and turns each CreateDevice request for a host and index into construction
 * args for the subclass's CreateDriver.
 */
using System;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
  abstract class StageBoxDriverFactory<T> : DeviceDriverFactory
  {
    readonly DanteDeviceClassification classification;

    protected abstract DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs args);

    protected StageBoxDriverFactory(DanteDeviceClassification classification)
    {
      this.classification = classification;
    }

    public sealed override DanteDeviceClassification DeviceClassification
    {
      get
      {
        return classification;
      }
    }

    public sealed override Type DeviceType
    {
      get
      {
        return typeof(T);
      }
    }

    /// <summary>
    /// Sealed, so subclasses only supply CreateDriver; host and index go into the args unchanged.
    /// </summary>
    protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
    {
      return CreateDriver(new DeviceDriverConstructionArgs(host, indexOnHost));
    }
  }
}
