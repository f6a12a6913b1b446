/*
 * Exposes a SeverityTraceSource and a read-only bool; ViewOptionsServerLayout extends this
 * contract.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.Severity;

    public interface ReferenceSerializerServerLayout
    {
        SeverityTraceSource Trace { get; }
        bool CloseClient { get; }
    }
}
