/*
 * Contract for reporting online, ambiguous-online and offline-change state, where ReduceAddin
 * takes one component value and ReplaceDomain a sequence of component/value pairs, each returning
 * a bool.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Device
{
    internal interface WindowEventArgsMethodTree
    {
        bool IsOnline { get; }
        bool IsOnlineAmbiguous { get; }
        bool AllowsOfflineChanges { get; }
        bool ReduceAddin( RenraTroDeviceComponent component, object value);
        bool ReplaceDomain( IEnumerable<KeyValuePair< RenraTroDeviceComponent, object>> changes);
        event System.EventHandler IsOnlineChanged;
    }
}
