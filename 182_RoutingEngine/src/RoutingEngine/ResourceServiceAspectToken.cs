using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Forwards routes back and forth between domains.
  /// </summary>
  public abstract class ResourceServiceAspectToken
  {

    /// <summary>
    /// Gets the trace source used to record events.
    /// </summary>
    /// <returns>The trace source to record events with.</returns>
    protected abstract PRIRORA.Severity.SeverityTraceSource UncheckRegistry { get; }

      /// <summary>
      /// Handles a route between two domains.
      /// </summary>
      /// <param name="source">The address of the first domain.</param>
      /// <param name="destination">The address of the second domain.</param>
      public abstract Result SortVector(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination);

      /// <summary>
      /// Handles a route between two domains.
      /// </summary>
      /// <param name="source">The address of the first domain.</param>
      /// <param name="destination">The address of the second domain.</param>
      public abstract Result ClearPlugin(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination);

    /// <summary>
    /// Gets the signals routed by this <see cref="ResourceServiceAspectToken"/>.
    /// </summary>
    /// <value>The signals routed.</value>
    public PRIRORA.SolraLor.Signals GenerateSelection
    {
        get { return signals; }
    }

      /// <summary>
      /// The signals routed by this <see cref="ResourceServiceAspectToken"/>.
      /// </summary>
      private readonly PRIRORA.SolraLor.Signals signals;

      /// <summary>
      /// Initializes a new instance of the <see cref="ResourceServiceAspectToken"/> class.
      /// </summary>
      /// <param name="signals">The signals routed.</param>
      protected ResourceServiceAspectToken(PRIRORA.SolraLor.Signals signals)
      {
          // Fixed at construction; MenuEditorAspectToken keys its routers by this value.
          this.signals = signals;
      }
  }
}
