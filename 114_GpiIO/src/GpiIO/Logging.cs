namespace PRIRORA.GpiIO {
    using System.Runtime.CompilerServices;
    using System.Diagnostics;
    
    
    /// <summary>
    /// Shared trace source for this module's diagnostics.
    /// </summary>
    internal static class Logging {
        
        /// <summary>
        /// Static readonly field: one instance per process, so every part of the module shares one
        /// trace source.
        /// </summary>
        public static readonly PRIRORA.Severity.SeverityTraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("GpiIO");
    }
}
