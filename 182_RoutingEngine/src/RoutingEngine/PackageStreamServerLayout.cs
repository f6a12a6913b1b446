namespace PRIRORA.RoutingEngine
{
    using PRIRORA.Severity;

    /// <summary>
    /// Holds the trace source of the routing engine.
    /// </summary>
    public sealed class PackageStreamServerLayout
    {
        /// <summary>
        /// The object with which to trace the behavior of the routing engine.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("RoutingEngine", true);
    }
}
