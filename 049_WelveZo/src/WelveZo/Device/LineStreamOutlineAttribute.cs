/*
 * Declares a contract that reports three outline flags, attaches a value to a device component,
 * checks a batch of component-value changes, and raises pathAvailable.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.WelveZo.Device;

    internal interface LineStreamOutlineAttribute
    {
        bool CleanOutline { get; }
        bool EditDomain { get; }
        bool AllowsOfflineChanges { get; }

        bool AttachComponent(RenraTroDeviceComponent component, object value);
        bool CheckGroup(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> changes);
        event EventHandler pathAvailable;
    }
}
