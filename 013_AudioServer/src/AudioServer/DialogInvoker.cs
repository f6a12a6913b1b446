using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Generic function that provides PFL To Main control.
    /// When set this proxies DisableOtherCut on the PFL Source.
    /// </summary>
    /// <seealso cref="DialogInvoker" />
    internal class DialogInvoker : BoolGenericFunction
    {
        /// <summary>
        /// The name.
        /// </summary>
        private static readonly string[] Names = { "PFL", "PFL To Main" };

        /// <summary>
        /// The id.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// The core.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Saved value for whether PFL To Main is engaged or not
        /// </summary>
        private bool alternateAction;

        /// <summary>
        /// Saved input validity for processing coupling
        /// </summary>
        private InputValidity couplingInputValidity = InputValidity.Valid;

        /// <summary>
        /// Saved value for processing coupling state
        /// </summary>
        private bool couplingState;

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogInvoker" /> class.
        /// </summary>
        public DialogInvoker(
            string assignerName,
            AssignerRegularity visibility,
            int socket,
            int chSelect,
            VectorType section)
            : base(DefaultValue, false)
        {
            // Asserted here because every hardware update dereferences the section unchecked.
            PriroraAssert.Assert(section != null);

            SetFunctions(
                new ServerResolver(
                    assignerName,
                    visibility,
                    socket,
                    chSelect,
                    Names,
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            // Assigned after SetFunctions, so a hardware update raised during SetFunctions would
            // find this field still null.
            monitorSection = section;
        }

        /// <summary>
        /// True while PFL To Main is engaged; the setter is private so only GenerateOptions changes
        /// it.
        /// </summary>
        public bool AlternateAction
        {
            get
            {
                return alternateAction;
            }

            private set
            {
                alternateAction = value;
            }
        }

        /// <summary>
        /// Inspects the state of PFL To Main and updates the state of hardware controlled by this assigner.
        /// </summary>
        protected override void UpdateHardware()
        {
            monitorSection.SaveStream();
        }

        /// <summary>
        /// Discards the hardware state and re-inspects the hardware.
        /// </summary>
        internal void CloseAspect(SwitchValueEventArgs value)
        {
            monitorSection.NavigateContext(value);
        }

        /// <summary>
        /// Value/Input Processing from the Assigner Control
        /// </summary>
        public void GenerateOptions(bool enabled)
        {
            // Repeated calls with the same state do nothing, so the display is not forced again
            // needlessly.
            if (enabled != AlternateAction)
            {
                AlternateAction = enabled;

                // Turn off Other Cut if PFL2Main is being enabled
                if (AlternateAction && CurrentBoolValue.BoolValue)
                {
                    // Clears the switch without forcing a display, since the coupling display
                    // below replaces it.
                    SetValue(BoolValueEventArgs.False, false, default(FunctionNewValueOrigin));
                }

                UpdateAlternateDisplay();
            }
        }

        public void IncreasePage(bool state, InputValidity inputValidity)
        {
            couplingState = state;
            couplingInputValidity = inputValidity;

            // Coupling state is always saved but only shown while engaged, so it is current when
            // engagement starts.
            if (AlternateAction)
            {
                UpdateAlternateDisplay();
            }
        }

        private void UpdateAlternateDisplay()
        {
            // While engaged the display mirrors the coupling state; null releases the forced
            // display when disengaged.
            GenericAssignerFunction.ForceDisplay(
                AlternateAction ? BoolValueEventArgs.GetBoolValueEventArgs(couplingState) : null);

            // Validity follows the coupling only while engaged and returns to Valid on disengage.
            GenericAssignerFunction.SetInputValidity(
                AlternateAction ? couplingInputValidity : InputValidity.Valid,
                true);
        }
    }
}
