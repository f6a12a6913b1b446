using System;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    internal interface ViewService
    {
        /// <summary>
        /// Gets a value indicating if this service is online.
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// Gets a value indicating if this service allows changes while offline.
        /// </summary>
        bool AllowsOfflineChanges { get; }
        /// <summary>
        /// Applies the value to the component and returns whether it was accepted.
        /// </summary>
        bool ToggleContext(RenraTroDeviceComponent component, object value);
        event EventHandler IsOnlineChanged;
    }
}
