/*
 * Base for device driver factories whose device classification is fixed at construction and whose
 * device type is the type argument. Subclasses pass a classification to the constructor, and the
 * two overrides report it and typeof(TDevice).
 */
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using System;

namespace SB_32_24.Driver
{
  internal abstract class DeploymentCollectionDirectoryManager<TDevice> : DeviceDriverFactory
  {
    /// <summary>
    /// Set once in the constructor and never reassigned, so the classification stays constant for
    /// the factory's lifetime.
    /// </summary>
    private readonly DanteDeviceClassification deviceClassification;

    protected DeploymentCollectionDirectoryManager(DanteDeviceClassification deviceClassification)
      : base()
    {
      this.deviceClassification = deviceClassification;
    }

    public override DanteDeviceClassification DeviceClassification
    {
      get
      {
        return this.deviceClassification;
      }
    }

    /// <summary>
    /// Comes from the closed generic argument, so each subclass reports the device type it was
    /// declared with and creates no instance to find it.
    /// </summary>
    public override Type DeviceType
    {
      get
      {
        return typeof (TDevice);
      }
    }
  }
}
