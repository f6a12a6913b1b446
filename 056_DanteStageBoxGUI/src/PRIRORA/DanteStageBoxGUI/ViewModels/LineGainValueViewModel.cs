/*
 * Represents a line-input gain value with its compensation controls: a select switch, the gain
 * value, a compensation gain point, a recalibration switch, nudge down and up switches, a trim LED
 * and a compensating-trim label. It keeps the clip-flag source passed to the constructor as
 * SignalClipFlags. Disposing clears that reference before the base container is disposed.
 * SecondaryRealValueViewModel is the compensation gain point under a second name, not a separate
 * control.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public class LineGainValueViewModel : ContainerViewModel, ISelectableRealValue, INotifyPropertyChanged, IHasGainCompensation, IHasGainCompensationCalibration
    {
        public LineGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Only a reference is kept here; the clip-flag source is not added as a child, so this
            // container does not dispose it.
            SignalClipFlags = signalClipFlags;

            // All eight controls are created and registered together here, and their private
            // setters keep them fixed after construction.
            AddChildren(SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel(),
                CompensationGainPoint = new RealAssignerControlViewModel(),
                CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
                NudgeDecrement = new LedSwitchAssignerControlViewModel(),
                NudgeIncrement = new LedSwitchAssignerControlViewModel(),
                TrimLedStatus = new LedAssignerControlViewModel(),
                CompensatingTrim = new LabelDisplayViewModel());
        }

        [AssignableControl("Select", null)]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>
        /// Returns the same object as CompensationGainPoint, so both names read and change one
        /// control.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;

        [AssignableAnalogueInputControl("Value", "LineGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        /// <summary>
        /// This is the channel's clip-flag source that InputChannelLineVm passes in, not a child
        /// control; Dispose sets it to null.
        /// </summary>
        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableAnalogueInputControl("NudgeDecrement", "LineGainCompensationPoint.NudgeDecrement")]
        public LedSwitchAssignerControlViewModel NudgeDecrement { get; private set; }

        [AssignableAnalogueInputControl("NudgeIncrement", "LineGainCompensationPoint.NudgeIncrement")]
        public LedSwitchAssignerControlViewModel NudgeIncrement { get; private set; }

        [AssignableAnalogueInputControl("TrimLedStatus", "LineGainCompensatingTrim.LedStatus")]
        public LedAssignerControlViewModel TrimLedStatus { get; private set; }

        [AssignableAnalogueInputControl("LineGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

        [AssignableAnalogueInputControl("ResetLineGainCompensation")]
        public LedSwitchAssignerControlViewModel CompensationGainReCal { get; private set; }

        [AssignableAnalogueInputControl("LineGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        /// <summary>
        /// The reference is cleared only when disposing is true. The finally block makes sure the
        /// base container's Dispose still runs if clearing it throws.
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
