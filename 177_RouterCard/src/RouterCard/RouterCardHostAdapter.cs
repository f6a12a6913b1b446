using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
namespace RouterCard
{
    /// <summary>
    /// This class exists to support root modules that wrap modules that would normally require a IHostsRouterCard with some kind of router card
    /// driver object.
    /// 
    /// An example of this usage is a RootIOCard where there is no need for a router card.
    /// </summary>
    abstract class RouterCardHostAdapter : IHostsRouterCard
    {
        /// <summary>
        /// The only member a subclass supplies; every other member of the interface throws
        /// NotSupportedException, so callers must not use them through this adapter.
        /// </summary>
        public abstract Card041 RouterCard { get; }

        protected RouterCardHostAdapter()
        {
        }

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
