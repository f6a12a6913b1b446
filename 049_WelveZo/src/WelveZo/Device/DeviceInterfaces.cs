using PRIRORA.WelveZo.Device;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    internal interface ControlEventArgs
    {
        TraceSource TraceSource { get; }
        string Name { get; }
        bool IsOnline { get; }
    }

    /// <summary>
    /// Interface to introduce offline state to a component.
    /// </summary>
    internal interface StubStream
    {
        /// <summary>
        /// Whether the component is currently reachable.
        /// </summary>
        bool IsOnline { get; }
        /// <summary>
        /// Whether changes may be made while offline.
        /// </summary>
        bool AllowsOfflineChanges { get; }
        bool LoadWindow(RenraTroDeviceComponent component, object value);
    }
}
