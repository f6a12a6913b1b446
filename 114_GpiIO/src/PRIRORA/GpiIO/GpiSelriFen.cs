namespace PRIRORA.GpiIO
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using NetworkTypes;
    using NetworkTypes.RoutingAssignerArgs;
    using NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine.IO;
    using UtilsLib;


    /// <summary>
    /// A selrifen for GPI.
    /// </summary>
    public sealed class GpiSelriFen : FixedConfigurationIO, IGpiSource
    {
        /// <summary>
        /// Used to send generated events.
        /// </summary>
        private readonly PulseGenerator pulseGenerator;

        /// <summary>
        /// The GPI source UID.
        /// </summary>
        private readonly int uid;

        /// <summary>
        /// The current GPIO states.
        /// </summary>
        private GpioCollection states;

        /// <summary>
        /// Occurs when there is a change in any GPIO states.
        /// </summary>
        private EventHandler<GpiStatesEventArgs> statesChanged;

        /// <summary>
        /// Occurs when activity is generated.
        /// </summary>
        private EventHandler<GpiInputEventArgs> activityGenerated;

        /// <summary>
        /// Used to protect shared states.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiSelriFen"/> class.
        /// </summary>
        /// <param name="index">
        /// The HwIndex.
        /// </param>
        /// <param name="numLegs">
        /// The number of legs.
        /// </param>
        public GpiSelriFen(int index, int numLegs)
            : base(index, numLegs)
        {
            PriroraAssert.Assert(numLegs >= 0);

            // The uid is taken before Register so the registry can key this source by it; Register
            // throws if the same uid is already present.
            this.uid = GpiSelriFenRegistry.Instance.RequestNewUid();

            // States start as one Unknown entry per leg, numbered from 1; with numLegs of 0 the
            // collection is empty and every SetState call returns false.
            this.States = GenerateStates(numLegs);

            this.pulseGenerator = Singleton<PulseGenerator>.Instance;

            GpiSelriFenRegistry.Instance.Register(this);
        }
        
        /// <summary>
        /// Gets IGpiSource.Uid.
        /// </summary>
        public int Uid
        {
            get
            {
                return this.uid;
            }
        }

        /// <summary>
        /// Creates a collection of GPIO objects.
        /// All objects in the collection have the Unknown state.
        /// </summary>
        /// <param name="numLegs">
        /// The number of legs.
        /// </param>
        /// <returns>
        /// The GPIO collection.
        /// </returns>
        private static GpioCollection GenerateStates(int numLegs)
        {
            // Pin numbers are one-based: numLegs 3 gives pins 1, 2 and 3 at list indexes 0, 1 and
            // 2.
            return new GpioCollection(Enumerable.Range(1, numLegs)      // Create pin numbers.
                                                .Select(num => new Gpio(num, Gpio.State.Unknown))  // Create Gpio's.
                                                .ToList());         // Force creation of list.
        }

        /// <summary>
        /// Generates output on this source.
        /// </summary>
        /// <param name="output">
        /// The output to present over this source.
        /// </param>
        /// <returns>
        /// True if the GenerateOutput call succeeds, false otherwise.
        /// </returns>
        public bool GenerateOutput(GpoCollection output)
        {
            PriroraAssert.Assert(output != null);

            GpiCollection inputs;
            // States are applied before either event is raised, so StatesChanged listeners see the
            // updated collection.
            this.HandleGpoStates(output, out inputs);

            //// Notify that states have changed.
            this.OnStatesChanged(new GpiStatesEventArgs(this.Uid, this.States));
            
            //// Generate input events.
            this.OnActivityGenerated(new GpiInputEventArgs(inputs));

            // Always true; unknown GPO states are skipped rather than reported as failure.
            return true;
        }

        /// <summary>
        /// Handles the GPO output and outputs the GPI
        /// that would be generated.
        /// </summary>
        /// <param name="output">
        /// The GPO collection.
        /// </param>
        /// <param name="inputs">
        /// The Gpi collection.
        /// </param>
        private void HandleGpoStates(GpoCollection output, out GpiCollection inputs)
        {
            PriroraAssert.Assert(output != null);

            var inputList = new List<Gpi>(output.GpoList.Count);
            // Null GPO entries are dropped before processing, so they produce no GPI and no state
            // change.
            var validList = output.GpoList.WhereNotNull().ToList();
            foreach (Gpo gpo in validList)
            {
                int num = gpo.Number;
                Gpi.State state;
                switch (gpo.Status)
                {
                    case Gpo.State.PulseOn:
                        this.SetState(num, Gpio.State.Set);
                        // Pulse indexes are zero-based, so pin 1 is configured as index 0; the
                        // pulse later reports back through PulseGenerated, which adds 1 again.
                        this.pulseGenerator.ConfigurePulse(num - 1, true, this.PulseGenerated);
                        state = Gpi.State.RisingEdge;
                        break;
                    case Gpo.State.On:
                        this.SetState(num, Gpio.State.Set);
                        state = Gpi.State.RisingEdge;
                        break;
                    case Gpo.State.PulseOff:
                        this.SetState(num, Gpio.State.NotSet);
                        this.pulseGenerator.ConfigurePulse(num - 1, false, this.PulseGenerated);
                        state = Gpi.State.FallingEdge;
                        break;
                    case Gpo.State.Off:
                        this.SetState(num, Gpio.State.NotSet);
                        state = Gpi.State.FallingEdge;
                        break;
                    default:
                        // An unrecognised GPO state asserts and then yields no GPI entry.
                        PriroraAssert.Assert(false);
                        continue;
                }

                // A GPI is reported even when SetState found no change or the pin number was out
                // of range.
                inputList.Add(new Gpi(num, state));
            }

            inputs = new GpiCollection(inputList);
        }

        /// <summary>
        /// Gets IGpiSource.States.
        /// </summary>
        public GpioCollection States
        {
            get
            {
                return this.states;
            }

            private set
            {
                this.states = value;
            }
        }

        /// <summary>
        /// Occurs when states change.
        /// </summary>
        public event EventHandler<GpiStatesEventArgs> StatesChanged
        {
            add
            {
                this.statesChanged += value;
            }

            remove
            {
                this.statesChanged -= value;
            }
        }

        /// <summary>
        /// Invokes a StatesChanged event.
        /// </summary>
        /// <param name="e">
        /// The GpiStatesEventArgs to pass to listeners.
        /// </param>
        private void OnStatesChanged(GpiStatesEventArgs e)
        {
            EventHandler<GpiStatesEventArgs> localEvent = this.statesChanged;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }

        /// <summary>
        /// Sets the GPIO state with the specified pin number.
        /// </summary>
        /// <param name="num">
        /// The pin number, one-based.
        /// </param>
        /// <param name="state">
        /// The new pin state.
        /// </param>
        /// <returns>
        /// True if a change is made.
        /// </returns>
        private bool SetState(int num, Gpio.State state)
        {
            //// Do one detailed check for valid pin index.
            lock (this.syncObject)
            {
                var index = num - 1; // Since GPI uses 1-based indexing.
                ReadOnlyCollection<Gpio> gpioList = this.States.GpioList;
                // Pin numbers above the leg count are ignored; a pin number of 0 or less would
                // give a negative index and is not caught here.
                if (index >= gpioList.Count)
                {
                    return false;
                }

                //// Do one detailed check for state change.
                if (gpioList[index].Status == state)
                {
                    return false;
                }

                //// If we're still here, we need to upgrade.
                var newGpioList = gpioList.ToList();
                newGpioList[index] = new Gpio(num, state);
                this.States = new GpioCollection(newGpioList);
                return true;
            }
        }

        /// <summary>
        /// Occurs when activty is generated.
        /// </summary>
        public event EventHandler<GpiInputEventArgs> GeneratedActivity
        {
            add
            {
                this.activityGenerated += value;
            }

            remove
            {
                this.activityGenerated -= value;
            }
        }

        /// <summary>
        /// Invokes the GeneratedActivity event.
        /// </summary>
        /// <param name="e">
        /// The new GpiInputEventArgs.
        /// </param>
        private void OnActivityGenerated(GpiInputEventArgs e)
        {
            var localEvent = this.activityGenerated;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }
        
        /// <summary>
        /// Handles the Pulse event, causing GPI to be generated
        /// if this GPI state hasn't already been set.
        /// </summary>
        /// <param name="e">
        /// The PulseEventArgs for the pulse, which will assert
        /// if null.
        /// </param>
        private void PulseGenerated(PulseEventArgs e)
        {
            PriroraAssert.Assert(e != null);

            // The pulse index is zero-based; index 0 maps back to pin 1.
            int num = e.Index + 1; // Since GPI is 1-indexed.
            
            // A true pulse state means Open and false means Closed.
            Gpio.State state = e.State ? Gpio.State.NotSet : Gpio.State.Set;
            bool changed = this.SetState(num, state);
            // Nothing is raised if the pin already holds this state or is out of range.
            if (!changed)
            {
                return;
            }

            //// Notify that states have changed.
            this.OnStatesChanged(new GpiStatesEventArgs(this.Uid, this.States));

            //// Generate input events.
            Gpi.State gpiState = state == Gpio.State.Set ? Gpi.State.RisingEdge : Gpi.State.FallingEdge;
            var gpi = new Gpi(num, gpiState);
            this.OnActivityGenerated(new GpiInputEventArgs(new GpiCollection(gpi)));
        }

        /// <summary>
        /// Gets the routing name of this endpoint.
        /// </summary>
        /// <returns>
        /// A user-friendly string represting the routing name of this endpoint.
        /// </returns>
        string IRoutable.RouteName
        {
            get
            {
                return string.Format("{0}", this.Index);
            }
        }

        /// <summary>
        /// Gets a value indicating the routing point type of this endpoint.
        /// </summary>
        /// <returns>
        /// The routing point type of this endpoint.
        /// </returns>
        RoutingPoint IRoutable.RoutingPoint 
        {
            get 
            { 
                return RoutingPoint.GpiSource; 
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Deregistering unhooks the registry from StatesChanged so it stops holding
                    // and updating this source.
                    GpiSelriFenRegistry.Instance.Deregister(this.Uid);
                    this.activityGenerated = null;
                }
            }
            finally
            {
                // Allow FixedConfigurationIO to dispose as well.
                base.Dispose(disposing);
            }
        }
    }
}
