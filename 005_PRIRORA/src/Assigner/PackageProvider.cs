/*
 * Holds one shared trace source, named by the given string and created at Warning level.
 */
namespace PRIRORA.AssignerLib
{
    internal static class PackageProvider
    {
        public static readonly PRIRORA.Severity.SeverityTraceSource activeSession = new PRIRORA.Severity.SeverityTraceSource("FunctionForwardingAssignerFunction", System.Diagnostics.SourceLevels.Warning);
    }
}
