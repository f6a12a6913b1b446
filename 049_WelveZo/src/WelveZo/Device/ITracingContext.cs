using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Identity, tracing and online state of a device database, as described by the members below.
    /// </summary>
    internal interface ITracingContext
    {
        /// <summary>
        /// Gets a reference to the WelveZo Traceing TraceSource owned by this DeviceDatabase.
        /// </summary>
        TraceSource TraceSource { get; }

        /// <summary>
        /// Gets the name of this DeviceDatabase.
        /// </summary>
        string Context { get; }

        /// <summary>
        /// Gets whether or not this DeviceDatabase is Online.
        /// </summary>
        bool IsOnline { get; }
    }
}
