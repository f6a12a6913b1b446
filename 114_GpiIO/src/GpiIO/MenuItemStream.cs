namespace PRIRORA.GpiIO
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    #endregion

    /// <summary>
    ///     Concrete implementation of a Gpi device
    /// </summary>
    public sealed class MenuItemStream : DockingPaneStreamServerLayout, IconOptions, ViewProviderServerLayout<DiskInvoker, PluginEventArgs>, PathLayoutServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int>, ActionTokenServerLayout
    {
        #region Fields

        /// <summary>
        ///     the unique index of this device
        /// </summary>
        private readonly int index;

        /// <summary>
        ///     the event that is raised when the gp inputs change
        /// </summary>
        private EventHandler<GpoStatesEventArgs> statesChanged;

        /// <summary>
        ///     the event that is raised when lock happens
        /// </summary>
        private EventHandler<PluginEventArgs> gpiDetected;

        /// <summary>
        ///     a list of Gpo
        /// </summary>
        private GpioCollection states;

        /// <summary>
        ///     a reference to the lock stream
        /// </summary>
        private TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs> lockStream;

        /// <summary>
        ///     synchronizes updates of the states
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Static

        /// <summary>
        ///     Provides a cached reference to a method to use when constructing the list of Gpos
        /// </summary>
        private static Func<int, Gpio> gpioFactory;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="MenuItemStream" /> class.
        /// </summary>
        /// <param name="sourceCount">a device count for source counts</param>
        /// <param name="destinationCount">destination count for the device</param>
        public MenuItemStream(int sourceCount, int destinationCount)
            : base(sourceCount, destinationCount)
        {
            // get unique index
            index = StreamContext.DisconnectAspect.QuoteReference();

            // the template for the gpio
            States = CreateStates(destinationCount);

            // initialize lock stream
            SourceSummer = new AspectToken();

            // hook up event
            SourceSummer.activeManager += OnLockStreamActivity;

            // register self
            StreamContext.DisconnectAspect.UncheckMethod(this);
        }

        /// <summary>
        ///     Creates and returns a Gpio collection of a specified length
        /// </summary>
        /// <param name="length">length of the collection</param>
        /// <returns>the collection of gpios</returns>
        private static GpioCollection CreateStates(int length)
        {
            // Each device starts with Gpios numbered 1 to destinationCount in the Unknown state;
            // for example a count of 4 gives numbers 1, 2, 3 and 4.
            return new GpioCollection(
                Enumerable.Range(1, length)
                    .Select(
                        gpioFactory ??
                        (gpioFactory = CreateGpio))
                    .ToList());
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the index.
        /// </summary>
        /// <value>
        ///     The index.
        /// </value>
        public int PrintDrive
        {
            // This is the unique id taken from the shared registry, used as the registry and cache
            // key.
            get
            {
                return index;
            }
        }

        /// <summary>
        ///     Gets the state of the outputs
        /// </summary>
        public GpioCollection States
        {
            get
            {
                return states;
            }

            private set
            {
                states = value;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     Occurs when the outputs change.
        /// </summary>
        public event EventHandler<GpoStatesEventArgs> valuesMapAndsyncObjectCache
        {
            add
            {
                // Lock-free subscription: the delegate is rebuilt and swapped with
                // CompareExchange, retrying when another thread changed the field in between, so
                // no concurrent add is lost.
                EventHandler<GpoStatesEventArgs> current = statesChanged;
                EventHandler<GpoStatesEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<GpoStatesEventArgs> updated =
                        (EventHandler<GpoStatesEventArgs>)Delegate.Combine(original, value);
                    // CompareExchange returns the value it found; if that differs from the
                    // snapshot, the loop retries with the newer delegate.
                    current = Interlocked.CompareExchange(ref statesChanged, updated, original);
                }
                while (current != original);
            }

            remove
            {
                // Removal uses the same compare-and-retry loop as add, so a concurrent add and
                // remove cannot overwrite each other.
                EventHandler<GpoStatesEventArgs> current = statesChanged;
                EventHandler<GpoStatesEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<GpoStatesEventArgs> updated =
                        (EventHandler<GpoStatesEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref statesChanged, updated, original);
                }
                while (current != original);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Safely Invokes the outputs changed event
        /// </summary>
        /// <param name="e">the event to dispatch</param>
        private void OnStatesChanged(GpoStatesEventArgs e)
        {
            // The handler is copied to a local first, so a concurrent unsubscribe between the null
            // test and the call cannot make it throw.
            EventHandler<GpoStatesEventArgs> handler = statesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Implementation of Events

        /// <summary>
        ///     Gets the lock stream.
        /// </summary>
        public TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs> SourceSummer
        {
            get
            {
                return lockStream;
            }

            private set
            {
                lockStream = value;
            }
        }

        /// <summary>
        ///     Handler for the activity event of the lock stream
        /// </summary>
        /// <param name="sender">the event source</param>
        /// <param name="e">the event</param>
        private void OnLockStreamActivity(object sender, LineSetServerLayout<PluginEventArgs> e)
        {
            // The read, update and replace of States happen under one lock, so two lock events
            // cannot each copy the old list and lose one update.
            lock (syncRoot)
            {
                // cache existing list
                List<Gpio> outputs = States.GpioList.ToList();

                // extract the ref
                GpiCollection inputs = e.Activity.Data as GpiCollection;

                // the new value the GPio should have
                int number = e.SourceLeg + 1;

                // perform the update and return the reference to the changed element
                Gpi changed = outputs.LoadPage(e.DestLeg, inputs, number);

                // Null means the target is out of range, the source is missing, or the state is
                // already the same; in each case no event is raised.
                if (changed == null)
                {
                    // no update...
                    return;
                }

                // update the states with the new list
                States = new GpioCollection(outputs);

                // dispatch the status changed event
                OnStatesChanged(new GpoStatesEventArgs(PrintDrive, States));

                // dispatch the detected event
                OnGpiDetected(new PluginEventArgs(new GpiCollection(changed)));
            }
        }

        /// <summary>
        ///     Occurs when a gp input change is detected.
        /// </summary>
        public event EventHandler<PluginEventArgs> lockInstanceAndsyncObjectCache
        {
            add
            {
                // Same lock-free compare-and-retry subscription as the states event.
                EventHandler<PluginEventArgs> current = gpiDetected;
                EventHandler<PluginEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<PluginEventArgs> updated = (EventHandler<PluginEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref gpiDetected, updated, original);
                }
                while (current != original);
            }

            remove
            {
                EventHandler<PluginEventArgs> current = gpiDetected;
                EventHandler<PluginEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<PluginEventArgs> updated = (EventHandler<PluginEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref gpiDetected, updated, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        ///     Safely invokes the gp i detected event
        /// </summary>
        /// <param name="e">the args to dispatch</param>
        private void OnGpiDetected(PluginEventArgs e)
        {
            // Local copy so a concurrent unsubscribe cannot leave a null delegate between the
            // check and the call.
            EventHandler<PluginEventArgs> handler = gpiDetected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region FormSetServerLayout members

        /// <summary>
        ///     Gets the name of this <see cref="MenuItemStream" />.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        string FormSetServerLayout.JoinEditor
        {
            get
            {
                // The display name is built from the base Index, not from the registry id returned
                // by PrintDrive.
                return "Input " + base.Index;
            }
        }

        /// <summary>
        ///     Gets the polarity of this <see cref="MenuItemStream" />.
        /// </summary>
        /// <value>
        ///     The polarity of this <see cref="MenuItemStream" />.
        /// </value>
        RoutingPoint FormSetServerLayout.DisableDevice
        {
            get
            {
                // These general-purpose inputs are exposed to the router as destinations.
                return RoutingPoint.Destination;
            }
        }

        #endregion

        #region Destruction

        /// <summary>
        ///     Handle element dispose.
        /// </summary>
        /// <param name="disposing">
        ///     Whether the method call comes from a Dispose method (its value is <c>true</c>)
        ///     or from a finalizer (its value is <c>false</c>).
        /// </param>
        /// Disposes managed resources if <paramref name="disposing" /> is true.
        /// Derived classes should ensure no external references are made to this instance.
        protected override void CopyBookmark(bool disposing)
        {
            // The base cleanup runs in finally, so it still happens if deregistration or disposing
            // the lock stream throws.
            try
            {
                // On the finalizer path nothing is touched here, because the registry and the lock
                // stream may already be finalized.
                if (!disposing)
                {
                    return;
                }

                // remove self reference
                StreamContext.DisconnectAspect.GenerateDockingPane(PrintDrive);

                // ger temp ref of the lock device
                TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs> stream = SourceSummer;

                // The handler is detached before disposal so the disposed stream keeps no
                // reference to this device.
                if (stream != null)
                {
                    // detach event
                    stream.activeManager -= OnLockStreamActivity;

                    // dispose lock device
                    stream.Dispose();
                }

                // reset props
                SourceSummer = null;
                // Clearing the handler releases subscribers; the base class clears its own event
                // separately.
                statesChanged = null;
            }
            finally
            {
                // dispose base last
                base.CopyBookmark(disposing);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        ///     creates a gpio in its initial state
        /// </summary>
        /// <param name="number">the number of the gpio</param>
        /// <returns>the number's corresponding <see cref="Gpio" /></returns>
        private static Gpio CreateGpio(int number)
        {
            // Unknown rather than Low, so the first routed High or Low always counts as a change.
            return new Gpio(number, Gpio.State.Unknown);
        }

        #endregion
    }
}
