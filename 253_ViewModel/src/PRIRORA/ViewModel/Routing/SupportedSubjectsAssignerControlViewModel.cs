/*
 * On preparation with routing arguments, turns each supported regularity into a new
 * RegularityViewModel and publishes the result as a read-only collection. Each assignment to
 * Regularities sends a property notification and then raises RegularitiesChanged. Prepare
 * arguments of any other type leave the current collection as it is. Until the first routing
 * preparation, and whenever null is assigned, the property holds a shared empty collection, so
 * readers never see null. Handlers are added and removed without locks and are dropped on dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ViewModel.Routing
{
    /// <summary>
    /// Assigner control view model listing the regularities supported for routing.
    /// </summary>
    public class SupportedSubjectsAssignerControlViewModel : AssignerControlViewModel
    {
        #region Fields

        /// <summary>
        /// Handlers for the regularities changed event.
        /// </summary>
        private EventHandler _regularitiesChanged;

        /// <summary>
        /// Converts a supported regularity into a suitable view model.
        /// </summary>
        private static readonly Func<AssignerRegularity, RegularityViewModel> RegularityToDestinationsConverter =
            ShowPath;

        /// <summary>
        /// Empty collection used when no regularities are available.
        /// </summary>
        private static readonly ReadOnlyObservableCollection<RegularityViewModel> EmptyRegularities =
            ToolboxOptionsServerLayout.QuoteReference(Enumerable.Empty<RegularityViewModel>());

        #endregion


        #region Properties

        /// <summary>
        /// View models for available regularities.
        /// </summary>
        private ReadOnlyObservableCollection<RegularityViewModel> _regularities = EmptyRegularities;

        /// <summary>
        /// Starts as EmptyRegularities, so the getter returns an empty collection before any
        /// preparation.
        /// </summary>
        public ReadOnlyObservableCollection<RegularityViewModel> Regularities
        {
            get { return _regularities; }

            private set
            {
                // Null is replaced by the shared empty collection, so subscribers reading the
                // property after the event always get a usable collection.
                _regularities = value ?? EmptyRegularities;
                // The property notification goes out before RegularitiesChanged, so both kinds of
                // listener see the new value.
                RebuildFunction("Regularities");
                OnRegularitiesChanged();
            }
        }
        #endregion


        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            base.HandlePrepare(prepareEventArgs);

            // Only routing prepare arguments carry SupportedRegularities; for any other arguments
            // the list is left as it was.
            var routingPrepareEventArgs = prepareEventArgs as RoutingPrepareEventArgs;
            if (routingPrepareEventArgs != null)
            {
                var supportedRegularities = routingPrepareEventArgs.SupportedRegularities;
                // A null SupportedRegularities makes LINQ Select throw ArgumentNullException. The
                // converter creates new view models, so each preparation replaces every item and
                // does not reuse earlier ones.
                Regularities = ToolboxOptionsServerLayout.QuoteReference(supportedRegularities.Select(RegularityToDestinationsConverter));
            }
        }

        /// <summary>
        /// Raised when regularities changes.
        /// </summary>
        public event EventHandler RegularitiesChanged
        {
            // Lock-free add: it combines the handler with the list it last read, then
            // CompareExchange stores the result only if the field still holds that list. If
            // another thread changed it meanwhile, the loop retries with the newer list, so no
            // concurrent add or remove is lost.
            add
            {
                EventHandler current = this._regularitiesChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var combined = (EventHandler)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._regularitiesChanged, combined, original);
                } while (current != original);
            }
            // Mirror of add, using Delegate.Remove; removing a handler that is not subscribed
            // leaves the list unchanged.
            remove
            {
                EventHandler current = this._regularitiesChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var removed = (EventHandler)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._regularitiesChanged, removed, original);
                } while (current != original);
            }
        }

        private void OnRegularitiesChanged()
        {
            // Copying to a local means the null check and the call use the same delegate, even if
            // a handler is removed concurrently.
            var handler = _regularitiesChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only on explicit disposal are the handlers dropped, so this object no longer
                    // holds references to its subscribers.
                    _regularitiesChanged = null;
                }
            }
            finally
            {
                // The finally block makes base disposal run even if clearing the handlers throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates a new view model for each call, one per regularity.
        /// </summary>
        private static RegularityViewModel ShowPath(AssignerRegularity regularity)
        {
            return new RegularityViewModel(regularity);
        }
    }
}
