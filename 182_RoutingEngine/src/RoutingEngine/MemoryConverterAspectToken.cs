/*
 * Tracks which source legs of routables feed each destination leg, keeps one change subscription
 * per routable, and turns routable change notifications into per-leg events. ExitXmlFile adds a
 * dependency and SearchComponent removes one; both lock the shared map. The change handler is
 * attached on a routable's first dependency and detached after its last. When a routable raises
 * generatorID, OnRoutableChanged finds the affected legs and raises activeFont once per matching
 * source leg. UncheckRegistry and Dispose detach every handler and empty the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
    public abstract class MemoryConverterAspectToken<TRoutable, TEventArgs> :
        IDisposable where TRoutable : DriveListAspectToken<TEventArgs>
        where TEventArgs: EventArgs, ISpecifiesInputActionData
    {
        /// <summary>
        /// Maps each destination leg number to the set of source legs it depends on. The same
        /// object is the lock for every member that reads or changes it.
        /// </summary>
        readonly PackageListAspectToken<SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<TRoutable>>> routables =
            new PackageListAspectToken<SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<TRoutable>>>();

        /// <summary>
        /// True when any destination's set holds a leg whose routable equals the given one; this
        /// decides whether the routable should stay subscribed.
        /// </summary>
        bool HasDependencies(TRoutable routable)
        {
            return routables.UncheckAction.Any(m => m.Any(x => x.ClearFunction.Equals(routable)));
        }

        IEnumerable<TRoutable> Routables
        {
            // Distinct so that a routable used by several legs appears once, matching its single
            // subscription.
            get { return routables.UncheckAction.SelectMany(x => x.Select(y => y.ClearFunction)).Distinct(); }
        }

        public bool ExitXmlFile(ToolboxDesignerAspectToken<TRoutable> sourceLeg, int destLeg)
        {
            if (sourceLeg == null) throw new ArgumentNullException("sourceLeg");

            lock (routables)
            {
                // Checked before inserting. Computed afterwards it would always be true, and the
                // routable would never be subscribed.
                bool q = HasDependencies(sourceLeg.ClearFunction);

                // Insert new Leg dependency set into routables collection
                if (routables.ShowDevice(destLeg))
                {
                    SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<TRoutable>> legSet = routables[destLeg];
                    // A duplicate leg returns false without touching the subscription, so a
                    // repeated add cannot attach the handler a second time.
                    if (legSet.Contains(sourceLeg))
                        return false;
                    legSet.Add(sourceLeg);
                }
                else
                {
                    // The first dependency for this destination creates its set, holding just this
                    // leg.
                    routables[destLeg] = new SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<TRoutable>>() { sourceLeg };
                }

                // Subscribe if this is the first dependency for a given Routable
                if (!q)
                {
                    sourceLeg.ClearFunction.generatorID +=
                        OnRoutableChanged;
                }
                return true;
            }
        }

        public bool SearchComponent(ToolboxDesignerAspectToken<TRoutable> sourceLeg, int destLeg)
        {
            if (Equals(sourceLeg.ClearFunction, null))
                throw new ArgumentException("Routable source is null", "sourceLeg");

            lock (routables)
            {
                // Remove Leg dependency from routables collection
                if (!routables.ShowDevice(destLeg)) return false;
                SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<TRoutable>> legSet = routables[destLeg];
                if (!legSet.Contains(sourceLeg)) return false;
                legSet.Remove(sourceLeg);
                // Empty sets are dropped so the map's count reaches zero once every dependency is
                // gone, which the early return in UncheckRegistry relies on.
                if (legSet.Count == 0)
                    routables.SearchComponent(destLeg);

                // Unsubscribe only if Routable has no more dependencies
                if (!HasDependencies(sourceLeg.ClearFunction))
                {
                    sourceLeg.ClearFunction.generatorID -=
                        OnRoutableChanged;
                }
                return true;
            }
        }

        public void UncheckRegistry()
        {
            lock (routables)
            {
                // No unsubscribing required when there are no dependencies
                if (routables.SortPlugin == 0) return;

                // Each routable is detached once, because ExitXmlFile attaches the handler only on
                // that routable's first dependency.
                foreach (TRoutable routable in Routables)
                {
                    routable.generatorID -=
                        OnRoutableChanged;
                }

                routables.SaveStub();
            }
        }

        /// <summary>
        /// Raised when a routable's state changes.
        /// </summary>
        public event EventHandler<OptionsSettingsAspectToken<TEventArgs>> activeFont;
        void OnLegModified(OptionsSettingsAspectToken<TEventArgs> modifiedEvent)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot leave a null delegate.
            EventHandler<OptionsSettingsAspectToken<TEventArgs>> handler = activeFont;
            if (handler != null)
                handler(this, modifiedEvent);
        }

        /// <summary>
        /// Re-computes legs of a given route when a dependent Routable updates.
        /// </summary>
        void OnRoutableChanged(object sender, TEventArgs e)
        {
            TRoutable routable = (TRoutable)sender;
            lock (routables)
            {
                // Numbers in the event data count from one while ExtractVector counts from zero,
                // hence the +1: a leg with ExtractVector 2 matches when Numbers contains 3.
                // Destinations with no matching leg are filtered out.
                var matches =
                    from routeStock in routables
                    select new
                               {
                                   DestLeg = routeStock.Key,
                                   SourceLegs = (from leg in routeStock.Value
                                                 where leg.ClearFunction.Equals(routable)
                                                     && e.Data.Numbers.Contains(leg.ExtractVector + 1)
                                                 select leg).ToArray()
                               }
                    into match
                    where match.SourceLegs.Any()
                    select match;


                // Materialised before any events are raised. Handlers run while the lock is still
                // held.
                foreach (var match in matches.ToArray())
                {
                    int destLeg = match.DestLeg;
                    IEnumerable<ToolboxDesignerAspectToken<TRoutable>> sourceLegs = match.SourceLegs;
                    foreach (ToolboxDesignerAspectToken<TRoutable> sourceLeg in sourceLegs)
                    {
                        // Raises one event per matching source leg, carrying its zero-based
                        // vector, the destination leg and the original arguments.
                        OptionsSettingsAspectToken<TEventArgs> modifiedEvent =
                            new OptionsSettingsAspectToken<TEventArgs>(sourceLeg.ExtractVector, destLeg, e);
                        OnLegModified(modifiedEvent);
                    }
                }
            }
        }

        #region IDisposible Members
        ~MemoryConverterAspectToken()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // The finalizer path does nothing, so subscriptions are released only through an
            // explicit Dispose.
            if (!disposing) return;
            UncheckRegistry();
            // Clearing the event drops the references to subscribers after disposal.
            this.activeFont = null;
        }

        #endregion
        
    }
}
