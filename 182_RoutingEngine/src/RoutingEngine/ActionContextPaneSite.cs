using System;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Event Arguments carrying a sender and its routes.
  /// </summary>
  public sealed class ActionContextPaneSite<TObservation> : EventArgs where TObservation : class, MemoryPaneSite
  {
    private readonly TObservation _AwaitActionCmd;
    private readonly Route[] _Queries;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionContextPaneSite{T}"/>.
    /// </summary>
    /// <param name="sender">
    /// The instance raising the event.
    /// </param>
    /// <param name="routes">
    /// The routes the event is about.
    /// </param>
    public ActionContextPaneSite (TObservation sender, Route[] routes)
    {
      _AwaitActionCmd = sender;
      // The array is stored without copying, so the sender, the handlers and anyone reading
      // SearchServer all share and can change it.
      _Queries = routes;
    }

    /// <summary>
    /// The instance raising the event.
    /// </summary>
    public TObservation DetachMenu { get { return _AwaitActionCmd; } }
    /// <summary>
    /// All routes for this event.
    /// </summary>
    public Route[] SearchServer { get { return _Queries; } }

  }
}
