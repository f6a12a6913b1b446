/*
 * Declares get-only properties for a router card, its reader-writer, an operating-level provider
 * and a trace source, which implementers supply.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.RouterCard
{
    public interface IHostsRouterCard
    {
        Card041 RouterCard { get; }
        ReaderWriter ReaderWriter { get; }
        IProvidesOperatingLevel OperatingLevel { get; }
        SeverityTraceSource Trace { get; }
    }
}
