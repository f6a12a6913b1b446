/*
 * Represents one effect slot as a container of display, select, DSP and routing child view models,
 * all created once by WireChildren during construction. The product family option decides the
 * routing shape: the live family wraps each routing LED in a labelled LED view model, while the
 * broadcast family binds the bare LEDs. LoadInScope opens a child assigner scope carrying the
 * slot's Regular and binds each child to a named control inside it. When the slot select LED turns
 * on, SlotSelected is raised through a compare-and-swap handler field.
 */
namespace PRIRORA.ViewModel.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Channel;
    using NetworkTypes;
    using Options;
    using UIFramework;
    using UIFramework.Assigner;

    /// <summary>
    /// Represents a single effect slot.
    /// </summary>
    public sealed class FxSlotViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Backing delegate for SlotSelected, changed only by the compare-and-swap loops in its
        /// accessors.
        /// </summary>
        EventHandler slotSelectedHandler;
        /// <summary>
        /// Slot index, passed into the child assigner scope and used by HostRackNumber; it is 0
        /// when the parameterless constructor is used.
        /// </summary>
        int regular;
        InsertedEffectViewModel insertedEffect;
        ValueDisplayStringViewModel fxNameDisplayStringViewModel;
        FxDisplayViewModel fxDisplayViewModel;
        LedSwitchAssignerControlViewModel fxSlotSelectViewModel;
        LabelDisplayViewModel fxSlotNumber;
        LedSwitchAssignerControlViewModel dspDeallocated;
        StringListAsLedAssignerControlViewModel routeInLed;
        StringListAsLedAssignerControlViewModel routeOutLed;
        StringListAsLedAssignerControlViewModel routeKeyLed;
        /// <summary>
        /// The three labelled routing views are created only in the live family; elsewhere they
        /// stay null, and LoadInScope reaches them only under the same family check.
        /// </summary>
        LabelLedViewModel routeIn;
        LabelLedViewModel routeOut;
        LabelLedViewModel routeKey;

        public FxSlotViewModel()
            : this(0)
        {
        }

        public FxSlotViewModel(int regular)
        {
            this.Regular = regular;
            this.WireChildren();
        }

        public int Regular
        {
            get
            {
                return this.regular;
            }

            private set
            {
                this.regular = value;
            }
        }

        public InsertedEffectViewModel InsertedEffect
        {
            get
            {
                return this.insertedEffect;
            }

            private set
            {
                this.insertedEffect = value;
            }
        }

        public ValueDisplayStringViewModel FxNameDisplayStringViewModel
        {
            get { return this.fxNameDisplayStringViewModel; }
            private set { this.fxNameDisplayStringViewModel = value; }
        }

        public FxDisplayViewModel FxDisplayViewModel
        {
            get { return this.fxDisplayViewModel; }
            private set { this.fxDisplayViewModel = value; }
        }

        public LedSwitchAssignerControlViewModel FxSlotSelectViewModel
        {
            get { return this.fxSlotSelectViewModel; }
            private set { this.fxSlotSelectViewModel = value; }
        }

        public LabelDisplayViewModel FxSlotNumber
        {
            get { return this.fxSlotNumber; }
            private set { this.fxSlotNumber = value; }
        }

        public LedSwitchAssignerControlViewModel DspDeallocated
        {
            get { return this.dspDeallocated; }
            private set { this.dspDeallocated = value; }
        }

        public StringListAsLedAssignerControlViewModel RouteInLed
        {
            get { return this.routeInLed; }
            private set { this.routeInLed = value; }
        }

        public StringListAsLedAssignerControlViewModel RouteOutLed
        {
            get { return this.routeOutLed; }
            private set { this.routeOutLed = value; }
        }

        public StringListAsLedAssignerControlViewModel RouteKeyLed
        {
            get { return this.routeKeyLed; }
            private set { this.routeKeyLed = value; }
        }

        public LabelLedViewModel RouteIn
        {
            get { return this.routeIn; }
            private set { this.routeIn = value; }
        }

        public LabelLedViewModel RouteOut
        {
            get { return this.routeOut; }
            private set { this.routeOut = value; }
        }

        public LabelLedViewModel RouteKey
        {
            get { return this.routeKey; }
            private set { this.routeKey = value; }
        }

        public int HostRackNumber
        {
            get
            {
                int slotNumber;
                // If the label does not parse, TryParse leaves slotNumber at 0, which makes the
                // result Regular plus slotsPerRack.
                Int32.TryParse(FxSlotNumber.Value, out slotNumber);

                int slotsPerRack = AssignerRegularityHelper.Max(
                    AssignerRegularity.PerRack);

                // For example, with Regular 10 and label "2", if slotsPerRack were 4 the result
                // would be 10 - (1 * 4) = 6.
                int hostRackNumber = this.Regular - ((slotNumber - 1) * slotsPerRack);

                return hostRackNumber;
            }
        }

        /// <summary>
        /// Initialises all the child view models.
        /// </summary>
        void WireChildren()
        {
            // Creates every child and registers it with the container; the routing LEDs are built
            // red and must exist before the live-family wrappers that take them as arguments.
            this.AddChildren(
                this.FxDisplayViewModel = new FxDisplayViewModel(),
                this.FxNameDisplayStringViewModel = new ValueDisplayStringViewModel(),
                this.InsertedEffect = new InsertedEffectViewModel(),
                this.FxSlotSelectViewModel = new LedSwitchAssignerControlViewModel(),
                this.FxSlotNumber = new LabelDisplayViewModel(),
                this.DspDeallocated = new LedSwitchAssignerControlViewModel(),

                // ReSharper disable once UseObjectOrCollectionInitializer
                this.RouteInLed = new StringListAsLedAssignerControlViewModel(LedColourType.Red),

                // ReSharper disable once UseObjectOrCollectionInitializer
                this.RouteOutLed = new StringListAsLedAssignerControlViewModel(LedColourType.Red),

                // ReSharper disable once UseObjectOrCollectionInitializer
                this.RouteKeyLed = new StringListAsLedAssignerControlViewModel(LedColourType.Red));

            // Each wrapper receives the matching LED created above, so this step depends on the
            // AddChildren call before it.
            if (Options.IsLiveFamily)
            {
                this.AddChildren(
                    this.RouteIn = new LabelLedViewModel(this.RouteInLed),
                    this.RouteOut = new LabelLedViewModel(this.RouteOutLed),
                    this.RouteKey = new LabelLedViewModel(this.RouteKeyLed));
            }

            // When the effect slot is selected, notifies listeners
            this.FxSlotSelectViewModel.BoolLedStateChanged += this.OnFxSlotSelectBoolLedStateChanged;
        }

        /// <summary>
        /// Fires an event when the FxSlotSelectViewModel state is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void OnFxSlotSelectBoolLedStateChanged(
            object sender,
            EventArgs e)
        {
            // Only a change to on raises SlotSelected; switching the LED off raises nothing.
            if (this.FxSlotSelectViewModel.BoolLedState)
            {
                this.OnSlotSelected();
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Every control below is built in a child scope that carries this slot's Regular; the
            // using block disposes that scope once all bindings are made.
            using (var childScope = new AssignerScope(assignerScope)
            {
                    Regular = this.Regular
                })
            {
                // These four children bind to fixed names inside the child scope; no slot number
                // is appended, unlike the band controls.
                childScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {this.FxDisplayViewModel, "FXLabel"},
                        {this.FxNameDisplayStringViewModel, "FXName"},
                        {this.FxSlotNumber, "FXSlotNo"},
                        {this.DspDeallocated, "DSPDeallocated"}
                    });

                // The inserted effect is loaded into a scope extended with the "FXImage." prefix
                // rather than bound to a single control.
                childScope.Extend("FXImage.").Load(new[] { this.InsertedEffect });

                // The slot select button is wired only at rack slot regularity; at other regularities
                // it gets no control.
                if (childScope.Regularity == AssignerRegularity.PerRackSlot)
                {
                    this.FxSlotSelectViewModel.BuildAssignerControl(childScope, "FXSlotSelect");
                }

                // Live family: each labelled routing view binds its button name and LED label
                // controls under the In, Out or Key button prefix.
                if (Options.IsLiveFamily)
                {
                    this.RouteIn.LoadInScope(
                        childScope.Extend("InButton."), "ButtonName", "OnOffLedLabel");

                    this.RouteOut.LoadInScope(
                        childScope.Extend("OutButton."), "ButtonName", "OnOffLedLabel");

                    this.RouteKey.LoadInScope(
                        childScope.Extend("KeyButton."), "ButtonName", "OnOffLedLabel");
                }

                // Broadcast family: the bare routing LEDs bind to a "Led" control under the same
                // button prefixes. The two family checks are independent, so both blocks run if
                // both options are set.
                if (Options.IsBroadcastFamily)
                {
                    this.RouteInLed.BuildAssignerControl(
                        childScope.Extend("InButton."), "Led");

                    this.RouteOutLed.BuildAssignerControl(
                        childScope.Extend("OutButton."), "Led");

                    this.RouteKeyLed.BuildAssignerControl(
                        childScope.Extend("KeyButton."), "Led");
                }
            }
        }

        /// <summary>
        /// Submits any pending input to the underlying value, in case
        /// the FxControlView is transitioned away from whilst the
        /// ComboBox is in edit mode.
        /// </summary>
        public void UpdateNameChange()
        {
            this.FxNameDisplayStringViewModel.SubmitInput();
        }

        /// <summary>
        /// Defines an event that is raised when an effect slot has been selected.
        /// </summary>
        public event EventHandler SlotSelected
        {
            // Retries until the field still holds the delegate that was read, so concurrent
            // subscriptions are not lost; the remove accessor uses the same loop with
            // Delegate.Remove.
            add
            {
                EventHandler eventHandler = this.slotSelectedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.slotSelectedHandler,
                        combined,
                        previous);
                } while (eventHandler != previous);
            }

            remove
            {
                EventHandler eventHandler = this.slotSelectedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.slotSelectedHandler,
                        remaining,
                        previous);
                } while (eventHandler != previous);
            }
        }

        void OnSlotSelected()
        {
            // Reads the field once into a local, so a concurrent removal cannot null it between
            // the check and the call.
            EventHandler eventHandler = this.slotSelectedHandler;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the requested effect type on the display child; this method does not change
        /// InsertedEffect itself.
        /// </summary>
        public void RequestSetSelectedEffect(RackEffect effect)
        {
            this.FxDisplayViewModel.RackEffectType = effect;
        }
    }
}
