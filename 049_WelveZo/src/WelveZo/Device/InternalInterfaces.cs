/*
 * Declares two internal contracts: one that sets device component values singly or in batches and
 * signals changes, and one that describes a plugin by name, enabled flag and trace source.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.WelveZo.Device;

    internal interface IAppliesComponentValues
    {
        bool IsEnabled { get; }

        bool IsConnected { get; }

        bool AllowsOfflineChanges { get; }

        bool TrySetValue(RenraTroDeviceComponent component, object value);

        bool TrySetValues(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> values);

        event EventHandler ValuesChanged;
    }

    internal interface IDevicePlugin
    {
        TraceSource Tracer { get; }

        string Name { get; }

        bool IsEnabled { get; }
    }
}
