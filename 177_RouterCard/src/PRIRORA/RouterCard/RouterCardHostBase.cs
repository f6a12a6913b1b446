namespace PRIRORA.RouterCard
{
    using System;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.Severity;

    /// <summary>
    /// Implements a base class for objects that host rack cards.
    /// </summary>
    internal abstract class RouterCardHostBase :
        IHostsRouterCard
    {
        /// <summary>
        /// Gets the hosted router card.
        /// </summary>
        public abstract Card041 RouterCard { get; }

        /// <summary>
        /// Gets the reader/writer of the host.
        /// </summary>
        public ReaderWriter ReaderWriter
        {
            // This host only supplies the router card; asking it for a reader/writer always
            // throws.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the operating level of the host.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel
        {
            // Asking this host for an operating level always throws.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the trace source for the host.
        /// </summary>
        public SeverityTraceSource Trace
        {
            // Asking this host for a trace source always throws.
            get { throw new NotSupportedException(); }
        }
    }
}
