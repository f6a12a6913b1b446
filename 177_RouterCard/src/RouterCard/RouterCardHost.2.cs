/*
 * Base class for objects that host a router card, where subclasses supply only the card; the
 * reader-writer, operating level and trace members throw NotSupportedException on any access, so
 * callers must not use them.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard
{
    internal abstract class RouterCardHost : IHostsRouterCard
    {
        /// <summary>
        /// Initializes a new instance of the RouterCardHost class.
        /// </summary>
        protected RouterCardHost()
        {
        }

        public abstract Card041 RouterCard { get; }

        public ReaderWriter ReaderWriter
        {
            get { throw new NotSupportedException(); }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }
    }
}
