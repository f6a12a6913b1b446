/*
 * Declares a SeverityTraceSource for tracing and a read-only bool flag, both inherited by
 * MenuDictionary.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.Severity;

    public interface RegistrySet
    {
        SeverityTraceSource Trace { get; }

        bool ExitAspect { get; }
    }
}
