/*
 * Tracks the state of a block of routed inputs and reports only real changes. The two extension
 * methods update a list of Gpio entries in place and return Gpi values that describe what changed.
 * ImageCollection keeps its states as a GpioCollection that it replaces rather than edits. When a
 * routed message arrives, it copies those states to a list, lets RebuildNode apply the message to
 * the copy, and swaps in a new collection only if something changed. A change raises uriSet with
 * the full states, which the BuilderOptions registry listens to, and then addressList with just
 * the changed input. Construction registers the device with the registry and disposal unregisters
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    public static class BuilderConverter
    {
        /// <summary>
        /// Applies a batch of new states to sourceInstance in place and returns one Gpi for each
        /// entry whose status actually changed; an empty result means nothing changed.
        /// </summary>
        public static List<Gpi> LoadMenuItem(
            this List<Gpio> sourceInstance,
            IEnumerable<Gpio> newStates)
        {
            var list = new List<Gpi>();
            foreach (var gpio in newStates.RebuildNode())
            {
                // Gpio numbers are one-based, so Number 3 addresses slot 2.
                var index = gpio.Number - 1;
                // Numbers past the end of the list are ignored, and so are entries whose status
                // already matches, so applying the same batch twice yields an empty list the
                // second time.
                if (index >= sourceInstance.Count || sourceInstance[index].Status == gpio.Status) continue;

                sourceInstance[index] = gpio;
                // Pressed maps to Set; every other status, including Idle and Unknown, maps to
                // Clear. Example: slot 2 holds Idle and Gpio(3, Pressed) arrives, so slot 2 is
                // replaced and Gpi(3, Set) is returned.
                var status = gpio.Status == Gpio.State.Pressed ? Gpi.State.Set : Gpi.State.Clear;
                list.Add(new Gpi(gpio.Number, status));
            }

            return list;
        }

        /// <summary>
        /// Copies one input from a routed GpiCollection into one slot of sourceInstance.
        /// destination is a zero-based slot index, while sourceNumber is the one-based Gpi number
        /// to look for in source. Returns the Gpi written, numbered by its destination slot, or
        /// null when nothing changed.
        /// </summary>
        public static Gpi RebuildNode(
            this List<Gpio> sourceInstance,
            int destination,
            GpiCollection source,
            int sourceNumber)
        {
            // A destination past the end of the list yields null without touching the list.
            if (sourceInstance.Count <= destination) return null;

            // If source holds no Gpi with the requested number, there is nothing to copy.
            var gpi = source.GpiList.RebuildNode().FirstOrDefault(item => item.Number == sourceNumber);
            if (gpi == null) return null;

            // Set becomes Pressed and any other Gpi status becomes Idle.
            var state = gpi.Status == Gpi.State.Set ? Gpio.State.Pressed : Gpio.State.Idle;

            // Only a real change is written. ImageCollection starts every slot as Unknown, so the
            // first message for a slot always counts as a change, even when it carries Clear.
            if (sourceInstance[destination].Status == state) return null;

            // Example: destination 0 and a Set Gpi numbered 2 give Gpio(1, Pressed) in slot 0 and
            // the return value Gpi(1, Set), so the result is renumbered to the slot where it
            // landed.
            var number = destination + 1;
            sourceInstance[destination] = new Gpio(number, state);
            return new Gpi(number, gpi.Status);
        }
    }

    /// <summary>
    /// Contains the state of all gpos
    /// </summary>
    public sealed class ImageCollection : RoutingEngine.TreeNodeLoaderPaneSite,
        FormSerializer,
        RoutingEngine.BitmapTokenPaneSite<TreeNodeConverter, BuilderScope>,
        RoutingEngine.PathFactoryPaneSite
    {
        /// <summary>
        /// Serializes HandleInputStatesChange so two routed messages cannot interleave their read,
        /// update and swap of States.
        /// </summary>
        private readonly object _synchro = new object();
        /// <summary>
        /// Assigned from the registry's counter in the constructor, not from the id argument passed
        /// to the base class.
        /// </summary>
        private readonly int _id;
        /// <summary>
        /// Replaced as a whole on each change instead of being edited, so a collection already
        /// handed out in event args keeps the states it had.
        /// </summary>
        private GpioCollection _gpiStates;
        private RoutingEngine.MenuStreamPaneSite<TreeNodeConverter, BuilderScope> _serverCall;

        /// <summary>
        /// Base constructor
        /// </summary>
        public ImageCollection(int id, int numberOfGpis)
            : base(id, numberOfGpis)
        {
            // The id must be set before the registration at the end of the constructor, because
            // DisconnectServer reads DeployImage as its key.
            _id = BuilderOptions.RebuildStore.AttachAssistant();
            // Every input starts as Unknown, so the first routed state for each slot is reported.
            States = GetDefaultStatesSrc(numberOfGpis);
            SourceSummer = new OptionsQueue();
            SourceSummer.sessionPosition += HandleInputStatesChange;
            // Registration comes last and throws ArgumentException if the id is already
            // registered; it also subscribes the registry to uriSet.
            BuilderOptions.RebuildStore.DisconnectServer(this);
        }

        private static GpioCollection GetDefaultStatesSrc(int count)
        {
            var numbers = Enumerable.Range(1, count);
            return new GpioCollection(numbers.Select(
                SelectStub).ToList());
        }

        private static Gpio SelectStub(int number)
        {
            return new Gpio(number, Gpio.State.Unknown);
        }

        /// <summary>
        /// Gets the ID of this gpo device
        /// </summary>
        public int DeployImage
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets a list containing the states of all gpis
        /// </summary>
        public GpioCollection States
        {
            get { return _gpiStates; }
            private set { _gpiStates = value; }
        }

        #region Events

        #region GpiChanged

        private EventHandler<GpoStatesEventArgs> _GpiChanged;
        /// <summary>
        /// Fires when a gpi changed by this gpo device
        /// </summary>
        public event EventHandler<GpoStatesEventArgs> uriSet
        {
            add
            {
                // Lock-free subscription: the new handler is combined onto the delegate last read
                // and published with CompareExchange. If another thread changed the field in the
                // meantime, the loop retries, so no subscription is lost. The remove accessor and
                // the other events in these files work the same way.
                EventHandler<GpoStatesEventArgs> handler = _GpiChanged;
                EventHandler<GpoStatesEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<GpoStatesEventArgs> value2 = (EventHandler<GpoStatesEventArgs>) System.Delegate.Combine(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<GpoStatesEventArgs>>(ref _GpiChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
            remove
            {
                EventHandler<GpoStatesEventArgs> handler = _GpiChanged;
                EventHandler<GpoStatesEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<GpoStatesEventArgs> value2 = (EventHandler<GpoStatesEventArgs>) System.Delegate.Remove(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<GpoStatesEventArgs>>(ref _GpiChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
        }

        /// <summary>
        /// Fires the <see cref="uriSet" /> event
        /// </summary>
        private void OnGpiChanged(GpoStatesEventArgs e)
        {
            // Reading the field once into a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<GpoStatesEventArgs> gpiChanged = _GpiChanged;
            if (gpiChanged != null)
                gpiChanged(this, e);
        }
        #endregion GpiChanged

        #region InputStatesChanged

        /// <summary>
        /// Source for all messages that want to route inputs
        /// </summary>
        public RoutingEngine.MenuStreamPaneSite<TreeNodeConverter, BuilderScope> SourceSummer
        {
            get { return _serverCall; }
            private set { _serverCall = value; }
        }

        private void HandleInputStatesChange(object sender, RoutingEngine.PluginResolverPaneSite<BuilderScope> e)
        {
            lock (_synchro)
            {
                // Works on a copy so that States stays untouched when the message brings no
                // change.
                var list = States.GpioList.ToList();
                var state = e.Activity.Data as GpiCollection;

                // SourceLeg is zero-based, hence the +1 to match one-based Gpi numbers, while
                // DestLeg is passed on as the zero-based slot. Example: SourceLeg 0 and DestLeg 2
                // copy Gpi 1 of the message into slot 2, which is reported as input 3.
                var changed = list.RebuildNode(e.DestLeg, state, e.SourceLeg + 1);

                if (changed == null)
                    return;

                // Both events are raised while _synchro is held, so handlers run inside the lock;
                // uriSet carries the full new states and addressList only the one changed input.
                States = new GpioCollection(list);
                OnGpiChanged(new GpoStatesEventArgs(DeployImage, States));
                OnGpiStatusChanged(new BuilderScope(new GpiCollection(changed)));
            }
        }

        #region GpiStatusChanged
        private EventHandler<BuilderScope> _gpiStatusChanged;
        /// <summary>
        /// Fires when one or more gpi statuses change
        /// </summary>
        public event EventHandler<BuilderScope> addressList
        {
            add
            {
                EventHandler<BuilderScope> handler = _gpiStatusChanged;
                EventHandler<BuilderScope> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<BuilderScope> value2 = (EventHandler<BuilderScope>) System.Delegate.Combine(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<BuilderScope>>(ref _gpiStatusChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
            remove
            {
                EventHandler<BuilderScope> handler = _gpiStatusChanged;
                EventHandler<BuilderScope> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<BuilderScope> value2 = (EventHandler<BuilderScope>) System.Delegate.Remove(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<BuilderScope>>(ref _gpiStatusChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
        }

        /// <summary>
        /// Fires the <see cref="addressList"/> event.
        /// </summary>
        private void OnGpiStatusChanged(BuilderScope e)
        {
            EventHandler<BuilderScope> handler = _gpiStatusChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #endregion

        #endregion

        #region IRouterConnection Members

        string RoutingEngine.MemoryPaneSite.PublishServer
        {
            // The route name is the word Input followed by the base class's AttachPackage value.
            get { return "Input " + base.AttachPackage; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingEngine.MemoryPaneSite.NavigateProcess
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.InPoint; }
        }

        #endregion

        #region IDisposable Members

        protected override void CheckToolbox(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Removes this device from the registry by id, which also unsubscribes the
                    // registry from uriSet.
                    BuilderOptions.RebuildStore.AttachContext(DeployImage);

                    // The property is read once into a local so that the unsubscribe and the
                    // Dispose act on the same instance.
                    var subscriberConverter = SourceSummer;
                    if (subscriberConverter != null)
                    {
                        subscriberConverter.sessionPosition -= HandleInputStatesChange;
                        subscriberConverter.Dispose();
                    }
                    SourceSummer = null;
                    _GpiChanged = null;
                }
            }
            finally
            {
                // The finally makes the base cleanup run even if the unregistration or disposal
                // above throws.
                base.CheckToolbox(disposing);
            }
        }

        #endregion
    }
}
