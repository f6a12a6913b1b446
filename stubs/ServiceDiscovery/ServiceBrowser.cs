// Stand-in for the ServiceBrowser class of the ServiceDiscovery library, a managed wrapper of a native
// DNS-SD (mDNS) browsing library, which no package registry serves. It holds the members the project's
// code calls; a browse sends no query onto the network: it is traced to the source set with
// SetTraceSource and announced through Browsed.

using System;
using System.Diagnostics;

namespace ServiceDiscovery
{
    /// <summary>
    /// Browses service types (such as "_netaudio-arc._udp") on network interfaces.
    /// </summary>
    public class ServiceBrowser
    {
        private static TraceSource traceSource;

        /// <summary>
        /// Raised on each browse with the interface indices, the service types and the flags.
        /// </summary>
        public static event Action<int[], string[], int> Browsed;

        /// <summary>
        /// Sets the trace source that every browser reports to.
        /// </summary>
        public static void SetTraceSource(TraceSource source)
        {
            traceSource = source;
        }

        /// <summary>
        /// Browses the service types on the network interfaces with these indices.
        /// </summary>
        public void Browse(int[] interfaceIndices, string[] serviceTypes, int flags)
        {
            traceSource?.TraceEvent(TraceEventType.Verbose, 0,
                $"Browsing {string.Join(", ", serviceTypes)} on interfaces [{string.Join(", ", interfaceIndices)}], flags {flags}");
            Browsed?.Invoke(interfaceIndices, serviceTypes, flags);
        }
    }
}
