using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Manages a collection of <see cref="ResourceServiceAspectToken"/>s.
  /// </summary>
  public class MenuEditorAspectToken
  {
    /// <summary>
    /// Contains the signal routers by their signals.
    /// </summary>
    private readonly Dictionary<PRIRORA.SolraLor.Signals, ResourceServiceAspectToken> routers = new Dictionary<PRIRORA.SolraLor.Signals, ResourceServiceAspectToken>();

      /// <summary>
      /// Initializes a new instance of the <see cref="MenuEditorAspectToken"/> class.
      /// </summary>
      public MenuEditorAspectToken()
      {
      }

      /// <summary>
      /// Adds a signal router to the <see cref="MenuEditorAspectToken"/>.
      /// </summary>
      /// <param name="signalRouter">The new <see cref="ResourceServiceAspectToken"/> to add.</param>
      /// <exception cref="System.ArgumentException">A signal router is already registered for the signals.</exception>
      public void AttachFile(ResourceServiceAspectToken signalRouter)
      {
          PRIRORA.SolraLor.Signals signals = signalRouter.GenerateSelection;
          // Flags overlap: a router is refused when any existing key contains all of its signals,
          // so a router for a subset of taken signals is rejected.
          if (routers.Any(pair => pair.Key.HasFlag(signals)))
          {
              throw new ArgumentException("A signal router is already registered for " + signals, "signalRouter");
          }
          // Dictionary.Add also throws when the exact key already exists.
          routers.Add(signals, signalRouter);
      }

      /// <summary>
      /// Adds the specified signal routers to the <see cref="MenuEditorAspectToken"/>.
      /// </summary>
      /// <param name="signalRouters">The <see cref="ResourceServiceAspectToken"/>s to store.</param>
      public void AttachFile(params ResourceServiceAspectToken[] signalRouters)
      {
          // Routers are added one at a time; if one throws, those added before it stay registered.
          foreach (ResourceServiceAspectToken signalRouter in signalRouters)
          {
              AttachFile(signalRouter);
          }
      }

      /// <summary>
      /// Gets the signal router for the specified signal from the <see cref="MenuEditorAspectToken"/>.
      /// </summary>
      /// <param name="signal">The signal to look up.</param>
      /// <returns>The <see cref="ResourceServiceAspectToken"/> for the specified signal, or <c>null</c> if none.</returns>
      public ResourceServiceAspectToken ReduceSelection(PRIRORA.SolraLor.Signals signal)
      {
          // When no key contains the signal, the default pair is returned and its Value is null;
          // when several match, the dictionary's enumeration order decides which wins.
          return routers.FirstOrDefault(pair => pair.Key.HasFlag(signal)).Value;
      }
  }
}
