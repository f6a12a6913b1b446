using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.SoftKeys
{
    /// <summary>
    /// Class that registers with the assigner an <see cref="EventAssignerControl"/> for every path of the given
    /// regularities, and fires <see cref="PathLabelChanged"/> when any of these assigner controls changes.
    /// </summary>
    public class PathLabelsMonitor
    {
        public PathLabelsMonitor()
        {
        }

        /// <summary>
        /// Makes the name of each set of assigner controls unique.
        /// </summary>
        private static int controlSetCounter = 1;

        /// <summary>
        /// Build an internal path label <see cref="EventAssignerControl"/> for every path in every
        /// given path regularity. This internal assigner control merely acquires the path
        /// label, it does not own it.
        /// </summary>
        /// <param name="pathRegularities">The path regularities for which to build path label
        /// <see cref="EventAssignerControl"/>s</param>
        public void BuildPathLabelAssignerControls(IEnumerable<AssignerRegularity> pathRegularities)
        {
            // Building twice would register a second full set of assigner controls and double
            // every label event, so a monitor builds its controls only once.
            if (controlsBuilt)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            foreach (AssignerRegularity regularity in pathRegularities)
            {
                // Min and Max are both inclusive, so a regularity with Min 1 and Max 48 gets 48
                // controls.
                for (var regular = regularity.Min(); regular <= regularity.Max(); regular++)
                {
                    // All controls of one build share a name suffix from the static counter, so
                    // two monitors in one process register differently named control sets.
                    var assignerControl = new EventAssignerControl("PathLabelControl" + controlSetCounter, regularity, regular, 0);
                    assignerControl.DisplayChanged += OnPathLabelControlDisplayChanged;
                    var assignerRegularityPn = new FunctionId(PathLabelFunction, regularity, regular, 0);
                    Assigner.TheAssigner.AssignById(assignerControl, assignerRegularityPn,
                        PathLabelLocation);
                }
            }

            // The counter is bumped once per build, not once per control, so the next monitor gets
            // a fresh name.
            controlSetCounter++;
            controlsBuilt = true;
        }

        private const string PathLabelFunction = "PathLabel";

        private const AssignerFunctionLocation PathLabelLocation = AssignerFunctionLocation.FrontPanel;

        /// <summary>
        /// Returns a dictionary of active region labels
        /// </summary>
        public Dictionary<Tuple<AssignerRegularity, int>, string> AllLabels
        {
            get
            {
                lock (pathLabels)
                {
                    // Callers get a copy made under the lock, so they can enumerate it while
                    // assigner callbacks keep writing labels.
                    return new Dictionary<Tuple<AssignerRegularity, int>, string>(pathLabels);
                }
            }
        }

        public string GetPathLabel(AssignerRegularity regularity, int regular)
        {
            var key = Tuple.Create(regularity, regular);
            string pathlabel;
            // A path never reported by the assigner yields null rather than an empty label, and
            // callers use that null to fall back to the path number.
            lock (pathLabels) { return pathLabels.TryGetValue(key, out pathlabel) ? pathlabel : null; }
        }

        /// <summary>
        /// Caches the path label of a path and raises the <see cref="PathLabelChanged"/> event.
        /// </summary>
        /// <param name="regularity">The <see cref="AssignerRegularity"/> of the path.</param>
        /// <param name="regular">The path number of the path.</param>
        /// <param name="pathLabel">The path label to cache for the path.</param>
        private void StorePathLabel(AssignerRegularity regularity, int regular, string pathLabel)
        {
            var key = Tuple.Create(regularity, regular);
            lock (this.pathLabels)
            {
                // Storing replaces any earlier label for the same path, so duplicate notifications
                // leave one entry.
                this.pathLabels[key] = pathLabel;
            }

            // The event is raised after the lock is released, so a handler that reads labels back
            // cannot deadlock on this dictionary.
            OnPathLabelChanged(new PathSpecifierEventArgs(regularity, regular));
        }

        private readonly Dictionary<Tuple<AssignerRegularity, int>, string> pathLabels =
            new Dictionary<Tuple<AssignerRegularity, int>, string>();
        private bool controlsBuilt;

        /// <summary>
        /// When an internal path name assigner control changes, cache the updated path name and raise the
        /// <see cref="PathLabelChanged"/> event.
        /// <remarks>The passed in arguments aren't necessarily newly-changed path labels; we don't get notified
        /// <em>just</em> when a path label changes. We get notified when the actual <see cref="FunctionId"/>
        /// changes, which could be because we've added a path number map. We just live with the extraneous events.
        /// </remarks>
        /// </summary>
        /// <param name="sender">The <see cref="EventAssignerControl"/> that changed.</param>
        /// <param name="e">The changed path label for the specified <see cref="EventAssignerControl"/>.</param>
        private void OnPathLabelControlDisplayChanged(object sender, ValueEventArgs e)
        {
            // The cast assumes every control built here reports NameDisplayValueEventArgs; any
            // other argument type throws.
            var valueEventArgs = (NameDisplayValueEventArgs) e;
            var new_value = valueEventArgs.LongName;
            var assignerControl = (AssignableControl) sender;
            StorePathLabel(assignerControl.Regularity, assignerControl.Regular, new_value);
        }

        private EventHandler<PathSpecifierEventArgs> pathLabelChanged;

        public event EventHandler<PathSpecifierEventArgs> PathLabelChanged
        {
            // Subscribers are combined with a compare-exchange retry loop, so concurrent add and
            // remove calls never lose a handler without taking a lock.
            add
            {
                EventHandler<PathSpecifierEventArgs> handler = pathLabelChanged;
                EventHandler<PathSpecifierEventArgs> prevHandler;
                do
                {
                    prevHandler = handler;
                    var newHandler = (EventHandler<PathSpecifierEventArgs>) Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref pathLabelChanged, newHandler, prevHandler);
                } while (handler != prevHandler);
            }
            remove
            {
                EventHandler<PathSpecifierEventArgs> handler = pathLabelChanged;
                EventHandler<PathSpecifierEventArgs> prevHandler;
                do
                {
                    prevHandler = handler;
                    var newHandler = (EventHandler<PathSpecifierEventArgs>) Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref pathLabelChanged, newHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        private void OnPathLabelChanged(PathSpecifierEventArgs e)
        {
            // The delegate is read once into a local so a handler removed between the null check
            // and the call cannot cause a null dereference.
            EventHandler<PathSpecifierEventArgs> pathLabelChangedLocal = pathLabelChanged;
            if (pathLabelChangedLocal != null) pathLabelChangedLocal(this, e);
        }
    }
}
