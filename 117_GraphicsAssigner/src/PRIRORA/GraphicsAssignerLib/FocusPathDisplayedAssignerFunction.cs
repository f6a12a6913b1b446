/*
 * Derives one on/off LED from three other assigner functions. Three internal automatic controls
 * are assigned by network function id, and each control's DisplayChanged handler records whether
 * that source LED is lit and then recomputes the output. The output is On only when the option
 * link source is lit and at least one of the fader-locked or assign-mode sources is lit. Input
 * from the surface is ignored, which matches the input-invalid setting passed to the base.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Lights when the option link is on and either the focus fader is locked or focus assign mode is on
    /// </summary>
    public class FocusPathDisplayedAssignerFunction : AssignerFunction
    {
        private readonly AutoEventAssignerControl optionLinkControl;
        private readonly AutoEventAssignerControl faderLockedControl;
        private readonly AutoEventAssignerControl assignModeControl;

        /// <summary>
        /// Last known state of each source. All three start false, so the output stays Off until
        /// the sources report.
        /// </summary>
        private bool optionLinkOn;
        private bool faderLockedOn;
        private bool assignModeOn;

        public FocusPathDisplayedAssignerFunction(string name,
                NetworkFunctionId optionLinkFunctionId,
                NetworkFunctionId focusFaderLockedFunctionId,
                NetworkFunctionId focusAssignModeFunctionId)
             : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch,
                        LedValueEventArgs.Off, InputValidity.InputInvalid,
                        OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            optionLinkControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            optionLinkControl.DisplayChanged += OptionLinkUpdate;
            Assigner.TheAssigner.AssignById(optionLinkControl, optionLinkFunctionId);

            faderLockedControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            faderLockedControl.DisplayChanged += FaderLockedUpdate;
            Assigner.TheAssigner.AssignById(faderLockedControl, focusFaderLockedFunctionId);

            assignModeControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            assignModeControl.DisplayChanged += AssignModeUpdate;
            Assigner.TheAssigner.AssignById(assignModeControl, focusAssignModeFunctionId);
        }

        private void OptionLinkUpdate(object sender, ValueEventArgs args)
        {
            var sourceLedOn = args as LedValueEventArgs;
            // Any argument that is not an LedValueEventArgs counts as off. Any LED status other
            // than Off counts as lit, not just On.
            optionLinkOn = (sourceLedOn != null && sourceLedOn.LedStatus != LedStatus.Off);
            UpdateControlDisplay();
        }

        private void FaderLockedUpdate(object sender, ValueEventArgs args)
        {
            var sourceLedOn = args as LedValueEventArgs;
            faderLockedOn = (sourceLedOn != null && sourceLedOn.LedStatus != LedStatus.Off);
            UpdateControlDisplay();
        }

        private void AssignModeUpdate(object sender, ValueEventArgs args)
        {
            var sourceLedOn = args as LedValueEventArgs;
            assignModeOn = (sourceLedOn != null && sourceLedOn.LedStatus != LedStatus.Off);
            UpdateControlDisplay();
        }

        protected override void Input(ValueEventArgs e) { }

        private void UpdateControlDisplay()
        {
            // Example: option link lit, fader unlocked and assign mode lit gives On. With the
            // option link off the result is Off whatever the other two are.
            SendToDisplays(optionLinkOn &&
                (faderLockedOn || assignModeOn) ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
