using System;
using JetBrains.Annotations;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Structure to place on a stack while building a string that represents a hierarchy of indices of devices and hosts in the
  /// system.
  /// </summary>
  sealed class DirectoryScope<T0, T1>
  {
    /// <summary>
    /// Constructs and instance of <see cref="DirectoryScope{T0, T1}"/>.
    /// </summary>
    /// <param name="hostDomain">Index of the port range.</param>
    /// <param name="deviceChannel">Device driver of a MADI port.</param>
    public DirectoryScope(T0 hostDomain, T1 deviceChannel)
    {
      // Immutable pair of a host-domain value and a device-channel value.
      _hostDomain = hostDomain;
      _deviceChannel = deviceChannel;
    }

    #region Member Variables

    private readonly T0 _hostDomain;

    private readonly T1 _deviceChannel;

    /// <summary>
    /// Gets the number of the port range in the system.
    /// </summary>
    /// <value>Index of the port range.</value>
    [UsedImplicitly]
    public T0 hostDomain => _hostDomain;

    /// <summary>
    /// Gets the device driver of the MADI port.
    /// </summary>
    /// <value>Device driver of the MADI port.</value>
    [UsedImplicitly]
    public T1 deviceChannel => _deviceChannel;

    #endregion
  }
}
