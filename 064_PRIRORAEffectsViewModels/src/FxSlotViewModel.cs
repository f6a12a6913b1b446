/*
 * Models one slot of an effects rack for the UI. The constructor stores a Regular index and builds
 * a fixed set of child view models, and LoadInScope later binds each child to named assigner
 * controls inside a child scope that carries that Regular. Which children exist and get bound
 * depends on the Options family flags: the Live family adds label-plus-LED wrappers for the in,
 * out and key routes, while the Broadcast family binds the route LEDs directly. Turning the
 * slot-select LED on raises SlotSelected, and HostRackNumber derives a rack-relative number from
 * Regular and the displayed slot number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using Options;

namespace PRIRORA.Effects.ViewModels
{
    public sealed class FxSlotViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region backing fields
        private int regular;
        private InsertedEffectViewModel fxImage;
        private ValueDisplayStringViewModel fxName;
        private FxDisplayViewModel fxLabel;
        private LedSwitchAssignerControlViewModel fxSlotSelect;
        private LabelDisplayViewModel fxSlotNo;
        private LedSwitchAssignerControlViewModel dspDeallocated;
        // Live
        private StringListAsLedAssignerControlViewModel routeInLed;
        private StringListAsLedAssignerControlViewModel routeOutLed;
        private StringListAsLedAssignerControlViewModel routeKeyLed;
        private LabelLedViewModel routeIn;
        private LabelLedViewModel routeOut;
        private LabelLedViewModel routeKey;
        #endregion
        
        /// <summary>
        /// The parameterless constructor delegates to the int constructor with Regular 0, so both
        /// paths run Initialise exactly once.
        /// </summary>
        [SuppressMessage("ReSharper", "DoNotCallOverridableMethodsInConstructor")]
        public FxSlotViewModel() : this(0)
        {
        }

        public FxSlotViewModel(int regular)
        {
            // Regular is stored before Initialise runs, and is later copied into the child scope
            // by LoadInScope and used by HostRackNumber.
            Regular = regular;
            Initialise();
        }
        
        /// <summary>
        /// The setter is private and only the constructor assigns it, so Regular stays fixed for
        /// the life of the instance.
        /// </summary>
        public int Regular
        {
            get
            {
                return regular;
            }
            private set
            {
                regular = value;
            }
        }

        /// <summary>
        /// Every child property here has a private setter and is assigned only in Initialise;
        /// RouteIn, RouteOut and RouteKey stay null unless IsLiveFamily is true.
        /// </summary>
        public InsertedEffectViewModel InsertedEffect
        {
            get
            {
                return fxImage;
            }
            private set
            {
                fxImage = value;
            }
        }

        public ValueDisplayStringViewModel FxNameDisplayStringViewModel
        {
            get
            {
                return fxName;
            }
            private set
            {
                fxName = value;
            }
        }

        public FxDisplayViewModel FxDisplayViewModel
        {
            get
            {
                return fxLabel;
            }
            private set
            {
                fxLabel = value;
            }
        }

        public LedSwitchAssignerControlViewModel FxSlotSelectViewModel
        {
            get
            {
                return fxSlotSelect;
            }
            private set
            {
                fxSlotSelect = value;
            }
        }

        public LabelDisplayViewModel FxSlotNumber
        {
            get
            {
                return fxSlotNo;
            }
            private set
            {
                fxSlotNo = value;
            }
        }

        public LedSwitchAssignerControlViewModel DspDeallocated
        {
            get
            {
                return dspDeallocated;
            }
            private set
            {
                dspDeallocated = value;
            }
        }

        public StringListAsLedAssignerControlViewModel RouteInLed
        {
            get
            {
                return routeInLed;
            }
            private set
            {
                routeInLed = value;
            }
        }

        public StringListAsLedAssignerControlViewModel RouteOutLed
        {
            get
            {
                return routeOutLed;
            }
            private set
            {
                routeOutLed = value;
            }
        }

        public StringListAsLedAssignerControlViewModel RouteKeyLed
        {
            get
            {
                return routeKeyLed;
            }
            private set
            {
                routeKeyLed = value;
            }
        }

        public LabelLedViewModel RouteIn
        {
            get
            {
                return routeIn;
            }
            private set
            {
                routeIn = value;
            }
        }

        public LabelLedViewModel RouteOut
        {
            get
            {
                return routeOut;
            }
            private set
            {
                routeOut = value;
            }
        }

        public LabelLedViewModel RouteKey
        {
            get
            {
                return routeKey;
            }
            private set
            {
                routeKey = value;
            }
        }

        /// <summary>
        /// Parses the slot-number display text and subtracts (slotNumber - 1) times the maximum for
        /// SIXTY_FOUR regularity, called N here, from Regular; for text "3" the result is Regular -
        /// 2N. A failed parse leaves the number at 0, which gives Regular + N, because the TryParse
        /// result is not checked.
        /// </summary>
        public int HostRackNumber
        {
            get
            {
                int fxSlotNumber;
                int.TryParse(FxSlotNumber.Value, out fxSlotNumber);
                var numRackSlots =  (int)AssignerRegularityHelper.Max(AssignerRegularity.SIXTY_FOUR);
                return Regular - (fxSlotNumber - 1) * numRackSlots;  
            }
        }

        private void Initialise()
        {
            // Registers the nine children that always exist. The assignments inside the call also
            // fill the properties, so the route LED view models exist before the Live block below
            // wraps them.
            AddChildren(
                FxDisplayViewModel = new FxDisplayViewModel(),
                FxNameDisplayStringViewModel = new ValueDisplayStringViewModel(), 
                InsertedEffect = new InsertedEffectViewModel(), 
                FxSlotSelectViewModel = new LedSwitchAssignerControlViewModel(),
                FxSlotNumber = new LabelDisplayViewModel(),
                DspDeallocated = new LedSwitchAssignerControlViewModel(),
                RouteInLed = new StringListAsLedAssignerControlViewModel(LedColourType.FOUR_WAY_LIT_WHITE),
                RouteOutLed = new StringListAsLedAssignerControlViewModel(LedColourType.FOUR_WAY_LIT_WHITE),
                RouteKeyLed = new StringListAsLedAssignerControlViewModel(LedColourType.FOUR_WAY_LIT_WHITE));

            // Live family only: each label view model is built around the matching route LED, so
            // this block must come after the LEDs are created above.
            if (Options.Options.IsLiveFamily)
            {
                AddChildren(
                    RouteIn = new LabelLedViewModel(RouteInLed),
                    RouteOut = new LabelLedViewModel(RouteOutLed),
                    RouteKey = new LabelLedViewModel(RouteKeyLed));
            }
               

              // Subscribed once, here; the handler runs on every LED state change but reacts only
              // to the on state.
              FxSlotSelectViewModel.BoolLedStateChanged += FxSlotSelectViewModel_BoolLedStateChanged;
        }

        private void FxSlotSelectViewModel_BoolLedStateChanged(object sender, EventArgs e)
        {
            // Only a change to the lit state raises SlotSelected; switching the LED off raises
            // nothing.
            if (FxSlotSelectViewModel.BoolLedState)
            {
                OnSlotSelected();
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Creates a child scope from the caller's scope with this slot's Regular, so every
            // control built below is addressed for this slot.
            var newScope = new AssignerScope(assignerScope)
            {
                Regular = Regular
            };
           
            // Disposing the scope at the end of the block ends it, so all building must happen
            // inside the block.
            using (newScope)
            {
                newScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        { FxDisplayViewModel, "FXLabel" },
                        { FxNameDisplayStringViewModel, "FXName"},
                        { FxSlotNumber, "FXSlotNo" },
                        { DspDeallocated, "DSPDeallocated" }
                    });
                
                // The inserted effect loads its own named controls, such as SelectedFX, in a scope
                // extended with the FXImage. prefix.
                newScope.Extend("FXImage.").Load(InsertedEffect);

                // The slot-select control is bound only when the scope's regularity is SIXTY_FIVE.
                if (newScope.Regularity == AssignerRegularity.SIXTY_FIVE)
                {
                    FxSlotSelectViewModel.BuildAssignerControl(newScope, "FXSlotSelect");
                }

                // RouteIn, RouteOut and RouteKey are non-null only under IsLiveFamily, which this
                // check mirrors. Each one gets button-name and LED-label controls under its own
                // button prefix.
                if (Options.Options.IsLiveFamily)
                {
                    RouteIn.LoadInScope(newScope.Extend("InButton."), "ButtonName", "OnOffLedLabel");
                    RouteOut.LoadInScope(newScope.Extend("OutButton."), "ButtonName", "OnOffLedLabel");
                    RouteKey.LoadInScope(newScope.Extend("KeyButton."), "ButtonName", "OnOffLedLabel");
                }

                // The Broadcast family binds the route LEDs themselves to a Led control, using the
                // same button prefixes as the Live branch.
                if (Options.Options.IsBroadcastFamily)
                {
                    RouteInLed.BuildAssignerControl(newScope.Extend("InButton."), "Led");
                    RouteOutLed.BuildAssignerControl(newScope.Extend("OutButton."), "Led");
                    RouteKeyLed.BuildAssignerControl(newScope.Extend("KeyButton."), "Led");
                }
            }
        }

        /// <summary>
        /// Updates the name change.
        /// </summary>
        public void UpdateNameChange()
        {
            // Commits any pending input on the name display by calling its SubmitInput.
            FxNameDisplayStringViewModel.SubmitInput();
        }

        public event EventHandler SlotSelected;

        private void OnSlotSelected()
        {
            // Copying the delegate to a local first means that a handler removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = SlotSelected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requests to set the selected effect.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public void RequestSetSelectedEffect(RackEffect effect)
        {
            // Only forwards the effect to the effect label view model; any reaction to the new
            // type happens in that setter.
            FxDisplayViewModel.RackEffectType = effect;
        }
    }
}
