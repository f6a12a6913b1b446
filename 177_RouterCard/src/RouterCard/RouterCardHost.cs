using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard
{
    /// <summary>
    /// Base for hosts that expose only the router card; every other IHostsRouterCard member throws
    /// NotSupportedException, so callers must not read them.
    /// </summary>
    internal abstract class RouterCardHost : IHostsRouterCard
    {
        /// <summary>
        /// Gets the router card object that's hosting this I/O card.
        /// </summary>
        public abstract Card041 RouterCard { get; }

        #region IHostsRouterCard Members

        /// <summary>
        /// Not supported.
        /// </summary>
        public ReaderWriter ReaderWriter { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Not supported.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Not supported.
        /// </summary>
        public SeverityTraceSource Trace { get { throw new NotSupportedException(); } }

        #endregion
    }
}
