using System.Diagnostics;

namespace WelveZo.Device
{
    /// <summary>
    /// Identity, tracing and online state of a device database, as described by the members below.
    /// </summary>
    internal interface Template
    {
        /// <summary>
        /// Gets a reference to the WelveZo Traceing TraceSource owned by this DeviceDatabase.
        /// </summary>
        TraceSource TraceSource { get; }

        /// <summary>
        /// Gets the name of this DeviceDatabase.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets whether or not this DeviceDatabase is Online.
        /// </summary>
        bool IsOnline { get; }
    }
}
