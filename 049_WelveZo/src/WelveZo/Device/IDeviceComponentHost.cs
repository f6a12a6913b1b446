using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
  /// <summary>
  /// Reports online status and takes offline setting changes for a device.
  /// </summary>
  internal interface IDeviceComponentHost
  {
    /// <summary>
    /// Subscribers can come and go to receive IsOnlineChanged events, but the value of this property only transitions
    /// between True and False when there is >= 1 subscribers.  Thus, when there are no subscribers, use
    /// IsOnlineAmbiguous, because the value of IsOnline will not track OnlineIndicatingDevice actual current state.
    /// </summary>
    bool IsOnline { get; }

    /// <summary>
    /// If there are no subscribers to IsOnlineChanged, then IsOnline will have the value at the time when the last
    /// subscriber unsubscribed.  In that case IsOnlineAmbiguous will be True.
    /// While there are subscribers to IsOnlineChanged, IsOnlineAmbiguous will be False and IsOnline will equal the
    /// OnlineIndicatingDevice's current actual state.
    /// </summary>
    bool IsOnlineAmbiguous { get; }

    /// <summary>
    /// Whether the OnlineIndicatingDevice supports offline changes through TransmitParameterState().
    /// </summary>
    bool AllowsOfflineChanges { get; }

    /// <summary>
    /// Attempt to set offline properties for the OnlineIndicatingDevice.  Will fail if the device is already online
    /// and corresponding to this HostName.
    /// </summary>
    /// <returns>
    /// Whether the assignment succeeded.
    /// </returns>
    bool TransmitParameterState(RenraTroDeviceComponent instance, object value);

    /// <summary>
    /// Batch set offline properties for the OnlineIndicatingDevice.  Will fail if the device is already online
    /// and corresponding to these HostName's.
    /// </summary>
    /// <returns>
    /// Whether the assignment succeeded.
    /// </returns>
    bool Commit(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> properties);

    /// <summary>
    /// Subscribes to the event.  Events will be generated while this OnlineIndicatingDevice was configured for
    /// any HostName.  Use IsOnline to determine online status for that HostName.
    /// </summary>
    event EventHandler IsOnlineChanged;
  }
}
