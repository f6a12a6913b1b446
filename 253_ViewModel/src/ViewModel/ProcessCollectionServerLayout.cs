/*
 * Collects the event labels sent for a console-wide "EventManagerUserKeys" function and publishes
 * them as a routing id to name dictionary. DeployIcon must be called once to create and assign the
 * listening control. After that, every event-list display update replaces the dictionary contents
 * and raises activeManager. Subscribers then read AllLabels, which is the live dictionary and not
 * a snapshot.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{

    /// <summary>
    /// Class which populates list of events
    /// </summary>
    internal sealed class ProcessCollectionServerLayout
    {
        #region Fields
        /// <summary>
        /// Set only after the assignment succeeds. If AssignById throws, DeployIcon can be called
        /// again.
        /// </summary>
        private bool _listening;
        private readonly Dictionary<int, string> _allLabels = new Dictionary<int, string>();
        #endregion


        /// <summary>
        /// Gets the dictionary mapping routing id to event label for all events in the base.
        /// </summary>
        public Dictionary<int, string> AllLabels
        {
            get
            {
                // The same dictionary instance is returned each time and is changed in place by
                // later updates.
                return _allLabels;
            }
        }

        /// <summary>
        /// Prepares this helper to receive events.
        /// </summary>
        public void DeployIcon()
        {
            if (_listening)
            {
                // A second call would assign a second control and subscribe the handler twice, so
                // it is refused.
                throw new InvalidOperationException("Assigner controls already built");
            }
            var eventManagerUserKeysControl = new EventAssignerControl(
                "EventManagerUserKeysControl", AssignerRegularity.PerConsole, 0, 0);
            // The handler is attached before assignment so that the first display value sent after
            // assignment is not missed.
            eventManagerUserKeysControl.DisplayChanged += handleDisplayChanged;

            var functionId = new FunctionId("EventManagerUserKeys",
                                            AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(eventManagerUserKeysControl,
                                            functionId, AssignerFunctionLocation.BigButtonGrid);
            _listening = true;
        }

        private void handleDisplayChanged(object sender, ValueEventArgs e)
        {
            var eventListValue = e as EventListValueEventArgs;
            if (eventListValue != null)
            {
                // Every update is a full replacement: events missing from the new list disappear
                // from the dictionary.
                _allLabels.Clear();

                foreach (var eventValue in eventListValue.EventList)
                {
                    // The indexer is used and not Add, so a repeated RoutingId does not throw; the
                    // last name in the list wins.
                    _allLabels[eventValue.RoutingId] = eventValue.Name;
                }

                // Raised after the dictionary is fully rebuilt, and also when the list is empty.
                raiseLabelsChanged();

            }
        }

        /// <summary>
        /// Event raised when <see cref="AllLabels"/> changes.
        /// </summary>
        public event EventHandler activeManager
        {
            // Lock-free add: the combined list is stored only if the field still holds the list
            // that was read; otherwise the loop retries with the newer list.
            add
            {
                EventHandler current = this._labelsChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var combined = (EventHandler)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._labelsChanged, combined, original);
                } while (current != original);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler current = this._labelsChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var removed = (EventHandler)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._labelsChanged, removed, original);
                } while (current != original);
            }
        }
        private EventHandler _labelsChanged;

        private void raiseLabelsChanged()
        {
            // A local copy keeps the null check and the call on the same delegate.
            var handler = _labelsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

    }
}
