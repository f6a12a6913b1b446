/*
 * Base for device links whose subclasses supply only HasEverResolved; the three IDeviceLink
 * properties are implemented explicitly and throw NotSupportedException whenever they are read.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.NetworkTypes.IODevice;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  internal abstract class ReferenceLoaderMethodTree : IDeviceLink
  {
    protected ReferenceLoaderMethodTree() { }

    public abstract bool HasEverResolved { get; }

    /// <summary>
    /// Explicit implementation, reachable only through an IDeviceLink reference; reading it always
    /// throws.
    /// </summary>
    DeviceLinkingContract IDeviceLink.Contract
    {
      get { throw new NotSupportedException(); }
    }

    DeviceResolutionData IDeviceLink.ResolutionData
    {
      get { throw new NotSupportedException(); }
    }

    DeviceSettings IDeviceLink.LinkSettings
    {
      get { throw new NotSupportedException(); }
    }
  }
}
