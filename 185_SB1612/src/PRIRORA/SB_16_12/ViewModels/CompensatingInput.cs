/*
 * Two view models describe the gain control of one analogue input: one for mic gain and one for
 * line gain. Apart from their binding keys, the two are built the same way. Each constructor
 * stores a signal-clip-flag source, then creates its selection, gain, compensation-point,
 * recalibrate, nudge, trim-LED and trim-label controls and registers each one as a child of the
 * container. Each control is exposed as an assignable property. Dispose drops the clip-flag
 * reference before the base container disposes.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;
using System.ComponentModel;

namespace PRIRORA.SB_16_12.ViewModels
{
    /// <summary>
    /// Mic-gain variant: its gain, compensation point, nudge, trim and reset controls are bound
    /// under "SB_16_12.AnalogueInput.MicGain…" keys.
    /// </summary>
    public class MicGainValueViewModel : ContainerViewModel, ISelectableRealValue, INotifyPropertyChanged, IHasGainCompensation, IHasGainCompensationCalibration
    {
        /// <summary>
        /// The clip-flag source is required; it is only stored here and is not passed to any of the
        /// child controls.
        /// </summary>
        public MicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Null is rejected by assertion rather than by an exception, so what happens on null
            // depends on how PriroraAssert behaves in the build.
            PriroraAssert.Assert(signalClipFlags != null);
            SignalClipFlags = signalClipFlags;
            // Each assignment sets the property and yields the new instance as an argument, so
            // every control is both stored and registered as a child in one step; a control
            // created outside this call would not be a child of the container.
            AddChildren(
                SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel(),
                CompensationGainPoint = new RealAssignerControlViewModel(),
                CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
                NudgeDecrement = new LedSwitchAssignerControlViewModel(),
                NudgeIncrement = new LedSwitchAssignerControlViewModel(),
                TrimLedStatus = new LedAssignerControlViewModel(),
                CompensatingTrim = new LabelDisplayViewModel()
            );
        }

        /// <summary>
        /// Only a control name is given here, with no binding key, unlike the other controls.
        /// </summary>
        [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>
        /// Returns the same instance as CompensationGainPoint, so code using the secondary value
        /// and code using the compensation point act on one control.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;

        [AssignableControl("MicGain", "SB_16_12.AnalogueInput.MicGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        /// <summary>
        /// The reference is held until Dispose sets it to null, so reading it after disposal yields
        /// null.
        /// </summary>
        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableControl("NudgeDecrement", "SB_16_12.AnalogueInput.MicGainCompensationPoint.NudgeDecrement")]
        public LedSwitchAssignerControlViewModel NudgeDecrement { get; private set; }

        [AssignableControl("NudgeIncrement", "SB_16_12.AnalogueInput.MicGainCompensationPoint.NudgeIncrement")]
        public LedSwitchAssignerControlViewModel NudgeIncrement { get; private set; }

        [AssignableControl("TrimLedStatus", "SB_16_12.AnalogueInput.MicGainCompensatingTrim.LedStatus")]
        public LedAssignerControlViewModel TrimLedStatus { get; private set; }

        [AssignableControl("ResetMicGainCompensation", "SB_16_12.AnalogueInput.ResetMicGainCompensation")]
        public LedSwitchAssignerControlViewModel CompensationGainReCal { get; private set; }

        [AssignableControl("MicGainCompensationPoint", "SB_16_12.AnalogueInput.MicGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

        [AssignableControl("MicGainCompensatingTrim", "SB_16_12.AnalogueInput.MicGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        /// <summary>
        /// The finally block makes sure base disposal still runs if clearing the reference throws.
        /// The reference is cleared only on the explicit disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    SignalClipFlags = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Line-gain counterpart of the mic-gain model, with the same child controls, the same order of
    /// registration and the same disposal. Only the binding keys differ, using "LineGain…" keys, so
    /// a change to one class usually needs the same change in the other.
    /// </summary>
    public class LineGainValueViewModel : ContainerViewModel, ISelectableRealValue, INotifyPropertyChanged, IHasGainCompensation, IHasGainCompensationCalibration
    {
        public LineGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            PriroraAssert.Assert(signalClipFlags != null);
            SignalClipFlags = signalClipFlags;
            AddChildren(
                SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel(),
                CompensationGainPoint = new RealAssignerControlViewModel(),
                CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
                NudgeDecrement = new LedSwitchAssignerControlViewModel(),
                NudgeIncrement = new LedSwitchAssignerControlViewModel(),
                TrimLedStatus = new LedAssignerControlViewModel(),
                CompensatingTrim = new LabelDisplayViewModel()
            );
        }

        [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>
        /// Same instance as CompensationGainPoint, as in the mic-gain model.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;

        /// <summary>
        /// The binding key is the only thing that sets this gain apart from the mic-gain control.
        /// </summary>
        [AssignableControl("LineGain", "SB_16_12.AnalogueInput.LineGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableControl("NudgeDecrement", "SB_16_12.AnalogueInput.LineGainCompensationPoint.NudgeDecrement")]
        public LedSwitchAssignerControlViewModel NudgeDecrement { get; private set; }

        [AssignableControl("NudgeIncrement", "SB_16_12.AnalogueInput.LineGainCompensationPoint.NudgeIncrement")]
        public LedSwitchAssignerControlViewModel NudgeIncrement { get; private set; }

        [AssignableControl("TrimLedStatus", "SB_16_12.AnalogueInput.LineGainCompensatingTrim.LedStatus")]
        public LedAssignerControlViewModel TrimLedStatus { get; private set; }

        [AssignableControl("LineGainCompensationPoint", "SB_16_12.AnalogueInput.LineGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

        [AssignableControl("ResetLineGainCompensation", "SB_16_12.AnalogueInput.ResetLineGainCompensation")]
        public LedSwitchAssignerControlViewModel CompensationGainReCal { get; private set; }

        [AssignableControl("LineGainCompensatingTrim", "SB_16_12.AnalogueInput.LineGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        /// <summary>
        /// Same pattern as the mic-gain model: the reference is cleared when disposing, and base
        /// disposal runs in finally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    SignalClipFlags = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
