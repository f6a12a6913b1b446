namespace PRIRORA.GpiIO
{
    using System;
    using System.Linq;
    using NetworkTypes;
    using NetworkTypes.RoutingAssignerArgs;
    using NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine.IO;
    using UtilsLib;

    /// <summary>
    /// Common base for a driver listening for input.
    /// </summary>
    public abstract class InputDriverBase : MultiGpiStatesIO<GpiStatesEventArgs>, IGpiSource
    {
        /// <summary>
        /// Occurs when an input signal occurs.
        /// </summary>
        private EventHandler<GpiInputEventArgs> activityGenerated;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputDriverBase"/> class.
        /// </summary>
        /// <param name="stateCount">
        /// The number of GPIO states to generate.
        /// </param>
        protected InputDriverBase(int stateCount) : base(stateCount)
        {
        }

        /// <summary>
        /// Applies the provided states to the GPI, assuming that they are valid for the GPI.
        /// Notifies listeners of state changes and creates a GPI input event for each new state.
        /// </summary>
        /// <param name="states">
        /// The Gpio to apply, asserts if null.
        /// </param>
        protected void ApplyStates(GpioCollection states)
        {
            PriroraAssert.Assert(states != null);

            // SetState runs as the Where filter, so states are applied while the query is
            // enumerated; ToList makes it run exactly once. Only entries that actually changed
            // become GPI entries.
            var changedStates = states.GpioList.WhereNotNull()
                                               .Where(this.SetState)
                                               .Select(gpio => new
                                                                   {
                                                                       gpio,
                                                                       pinIsSet = gpio.Status == Gpio.State.Set
                                                                   })
                                               .Select(gpioWithClosedBool => new Gpi(gpioWithClosedBool.gpio.Number, 
                                                                                     gpioWithClosedBool.pinIsSet ? Gpi.State.RisingEdge : Gpi.State.FallingEdge))
                                               .ToList();
            // When nothing changed, neither event is raised, so repeated identical inputs stay
            // silent.
            if (changedStates.Count == 0)
            {
                return;
            }
            
            //// Notify that states have changed.
            this.OnStatesChanged(new GpiStatesEventArgs(this.States));

            //// Generate input events.
            this.ExecuteActivityGenerated(new GpiInputEventArgs(new GpiCollection(changedStates)));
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
                // Every input driver gives the same route name, unlike GpiSelriFen, which uses
                // its index.
                return "Input";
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
                return RoutingPoint.GpiInputPort;
            }
        }

        /// <summary>
        /// Gets a user-friendly string representation of this object.
        /// </summary>
        /// <returns>
        /// A user-friendly string representation of this object.
        /// </returns>
        public override string ToString()
        {
            return "GPI Input: " + base.ToString();
        }

        /// <summary>
        /// Occurs when generated Activity occurs.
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
        /// The GpiInputEventArgs to include in the event.
        /// </param>
        private void ExecuteActivityGenerated(GpiInputEventArgs e)
        {
            EventHandler<GpiInputEventArgs> localEvent = this.activityGenerated;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }
        
        private bool SetState(Gpio gpio)
        {
            // A null gpio is not checked here; ApplyStates filters nulls out before calling this.
            return this.SetState(gpio.Number, gpio.Status);
        }
    }
}
