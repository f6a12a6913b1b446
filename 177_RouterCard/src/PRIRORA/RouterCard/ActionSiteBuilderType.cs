/*
 * Abstract router card host that exposes only the card a subclass supplies; its reader-writer,
 * operating level and trace members always throw NotSupportedException.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.RouterCard
{
    abstract class ActionSiteBuilderType : IHostsRouterCard
    {

        protected ActionSiteBuilderType()
        {
        }

        public abstract Card041 RouterCard { get; }

        public ReaderWriter ReaderWriter => throw new NotSupportedException();
        public IProvidesOperatingLevel OperatingLevel => throw new NotSupportedException();
        public SeverityTraceSource Trace => throw new NotSupportedException();
    }
}
