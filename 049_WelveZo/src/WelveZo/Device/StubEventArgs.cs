/*
 * Contract exposing online state, an ambiguity flag, permission for offline changes, two
 * boolean-returning operations on device components, and an online-change event.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    interface StubEventArgs
    {
        bool IsOnline { get; }
        bool IsOnlineAmbiguous { get; }
        bool AllowsOfflineChanges { get; }

        bool DisableGroup(RenraTroDeviceComponent component, object value);
        bool ChangeDevice(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> changes);

        event EventHandler IsOnlineChanged;
    }
}
