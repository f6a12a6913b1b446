using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
  /// <summary>
  /// Holds the trace source of the routing module.
  /// </summary>
  public sealed class DriveLayoutRegistryTree {
    
    /// <summary>
    /// Trace source of this module.
    /// </summary>
    public static readonly SeverityTraceSource urlList = new SeverityTraceSource("RoutingEngine", true);
  }
}
