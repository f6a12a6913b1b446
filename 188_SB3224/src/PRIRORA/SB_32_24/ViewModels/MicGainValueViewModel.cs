/*
 * Exposes a microphone gain control and its gain-compensation controls as one container of
 * assigner child view models. The constructor builds all eight children and registers them with
 * the container in a single step. SecondaryRealValueViewModel returns the same object as
 * CompensationGainPoint, so both names reach one control. The clip-flag source comes from the
 * caller, is asserted non-null and is dropped on dispose.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.ViewModels
{
    public class MicGainValueViewModel : ContainerViewModel, ISelectableRealValue, IHasGainCompensation, IHasGainCompensationCalibration
    {
        public MicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            PriroraAssert.Assert(signalClipFlags != null);
            SignalClipFlags = signalClipFlags;
            // Each property is assigned inside the array initializer, so creating and registering
            // a child happen together; a new control property must also be added here to become a
            // child of the container.
            AddChildren(new ViewModel[]
            {
                SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel(),
                CompensationGainPoint = new RealAssignerControlViewModel(),
                CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
                NudgeDecrement = new LedSwitchAssignerControlViewModel(),
                NudgeIncrement = new LedSwitchAssignerControlViewModel(),
                TrimLedStatus = new LedAssignerControlViewModel(),
                CompensatingTrim = new LabelDisplayViewModel()
            });
        }

        [AssignableControl("Select", null)]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>
        /// Returns the same instance as CompensationGainPoint rather than a copy, so a change made
        /// through either name shows in both.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;

        [AssignableControl("MicGain", "SB_32_24.AnalogueInput.MicGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableControl("NudgeDecrement", "SB_32_24.AnalogueInput.MicGainCompensationPoint.NudgeDecrement")]
        public LedSwitchAssignerControlViewModel NudgeDecrement { get; private set; }

        [AssignableControl("NudgeIncrement", "SB_32_24.AnalogueInput.MicGainCompensationPoint.NudgeIncrement")]
        public LedSwitchAssignerControlViewModel NudgeIncrement { get; private set; }

        [AssignableControl("TrimLedStatus", "SB_32_24.AnalogueInput.MicGainCompensatingTrim.LedStatus")]
        public LedAssignerControlViewModel TrimLedStatus { get; private set; }

        [AssignableControl("ResetMicGainCompensation", "SB_32_24.AnalogueInput.ResetMicGainCompensation")]
        public LedSwitchAssignerControlViewModel CompensationGainReCal { get; private set; }

        [AssignableControl("MicGainCompensationPoint", "SB_32_24.AnalogueInput.MicGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

        [AssignableControl("MicGainCompensatingTrim", "SB_32_24.AnalogueInput.MicGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The reference is cleared only on an explicit dispose, not when called with
                // disposing false.
                if (disposing)
                {
                    // Only the reference is dropped; the clip-flag object was supplied by the
                    // caller and is not disposed here.
                    SignalClipFlags = null;
                }
            }
            finally
            {
                // Placed in finally so the base cleanup of the children still runs if the step
                // above throws.
                base.Dispose(disposing);
            }
        }
    }
}
