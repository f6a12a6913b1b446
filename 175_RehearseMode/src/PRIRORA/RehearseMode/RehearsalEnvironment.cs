using PRIRORA.Severity;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// What the rehearse-mode classes share: the trace source they write to. No file of the first commit
    /// holds this class; it is written from its callers, with the members they use.
    /// </summary>
    public static class RehearsalEnvironment
    {
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("RehearseMode", true);
    }
}
