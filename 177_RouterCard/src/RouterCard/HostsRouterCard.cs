/*
 * Abstract base for router card hosts whose only real member is the abstract RouterCard.
 * ReaderWriter, OperatingLevel and Trace each throw NotSupportedException, so callers must not
 * reach them through IHostsRouterCard.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace RouterCard
{
    internal abstract class HostsRouterCard : PRIRORA.RouterCard.IHostsRouterCard
    {
        public abstract PRIRORA.RouterCard.Card041 RouterCard { get; }

        protected HostsRouterCard()
        {
        }

        public ReaderWriter ReaderWriter
        {
            get { throw new System.NotSupportedException(); }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { throw new System.NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
