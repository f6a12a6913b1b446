/*
 * Models the line gain of an analogue input together with its gain compensation. The constructor
 * registers a select switch, the gain value, a compensation point, a recalibrate switch, two nudge
 * switches, a trim LED and a trim label as children. The clip flags object passed in is held
 * outside that child list and released when the model is disposed. The compensation point doubles
 * as the secondary real value of the selectable value interface.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using TempestDante.IODevice.ViewModels;
    using TempestDante.IODevice.ViewModels.Interfaces;

    using UIFramework;
    using UIFramework.Assigner;
    using UIFramework.Assigner.Annotations;

    using UtilsLib;

    public class LineGainValueViewModel : ContainerViewModel, ISelectableRealValue, IHasGainCompensation, IHasGainCompensationCalibration
    {
        #region ctors...

        public LineGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // The clip flags are required; this assertion checks for them before the reference is
            // stored.
            PriroraAssert.Assert(signalClipFlags != null);

            this.SignalClipFlags = signalClipFlags;

            // Eight controls are created and registered in one step. Each assignment also sets its
            // property, so the property and the child entry are the same object.
            AddChildren(
                new ViewModel[]
                    {
                        this.SelectViewModel = new LedSwitchAssignerControlViewModel(), this.RealValueViewModel = new RealAssignerControlViewModel(), this.CompensationGainPoint = new RealAssignerControlViewModel(), this.CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
                        this.NudgeDecrement = new LedSwitchAssignerControlViewModel(), this.NudgeIncrement = new LedSwitchAssignerControlViewModel(), this.TrimLedStatus = new LedAssignerControlViewModel(), this.CompensatingTrim = new LabelDisplayViewModel()
                    });
        }

        #endregion

        #region Properties implementing the ISelectableRealValue;

        /// <summary>
        /// The second argument is null, so this control gets a local name but, unlike the others
        /// here, no SB_32_24 key.
        /// </summary>
        [AssignableControl("Select", null)]
        public LedSwitchAssignerControlViewModel SelectViewModel {
            get;
            private set;
        }

        /// <summary>
        /// An alias rather than a separate control: it returns the CompensationGainPoint instance
        /// itself, so both names always refer to one object.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => this.CompensationGainPoint;

        #endregion

        #region Public properties implementing the ISelectableRealValue;

        /// <summary>
        /// Assigned under the local name LineGain, which differs from the property name; renaming
        /// the property leaves the key unchanged.
        /// </summary>
        [AssignableControl("LineGain", "SB_32_24.AnalogueInput.LineGain")]
        public RealAssignerControlViewModel RealValueViewModel {
            get;
            private set;
        }

        #endregion

        #region Signal clip flags. . .

        public IHasCompensationSignalClipFlags SignalClipFlags {
            get;
            private set;
        }

        #endregion

        #region Nudges...

        /// <summary>
        /// Both nudge switches are keyed under the LineGainCompensationPoint path.
        /// </summary>
        [AssignableControl("NudgeDecrement", "SB_32_24.AnalogueInput.LineGainCompensationPoint.NudgeDecrement")]
        public LedSwitchAssignerControlViewModel NudgeDecrement {
            get;
            private set;
        }

        [AssignableControl("NudgeIncrement", "SB_32_24.AnalogueInput.LineGainCompensationPoint.NudgeIncrement")]
        public LedSwitchAssignerControlViewModel NudgeIncrement {
            get;
            private set;
        }

        /// <summary>
        /// A plain LED, not a switch, keyed under the compensating trim path alongside the
        /// CompensatingTrim label.
        /// </summary>
        [AssignableControl("TrimLedStatus", "SB_32_24.AnalogueInput.LineGainCompensatingTrim.LedStatus")]
        public LedAssignerControlViewModel TrimLedStatus {
            get;
            private set;
        }

        #endregion

        [AssignableControl("LineGainCompensationPoint", "SB_32_24.AnalogueInput.LineGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint {
            get;
            private set;
        }
        
        /// <summary>
        /// Called ReCal here but assigned as ResetLineGainCompensation; only the attribute strings
        /// define the key.
        /// </summary>
        [AssignableControl("ResetLineGainCompensation", "SB_32_24.AnalogueInput.ResetLineGainCompensation")]
        public LedSwitchAssignerControlViewModel CompensationGainReCal {
            get;
            private set;
        }

        [AssignableControl("LineGainCompensatingTrim", "SB_32_24.AnalogueInput.LineGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim {
            get;
            private set;
        }

        #region Dispose. . .

        /// <summary>
        /// Only when disposing is true is the clip flags reference dropped. The finally block makes
        /// base disposal run even if that step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try {
                if (disposing) {
                    this.SignalClipFlags = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
