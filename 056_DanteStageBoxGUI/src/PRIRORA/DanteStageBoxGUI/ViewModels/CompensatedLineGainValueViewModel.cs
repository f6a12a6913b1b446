/*
 * Groups the line-gain controls of one compensated input channel: a select switch, the gain value,
 * a compensation gain point and a compensating trim label. All four are created in the constructor
 * and registered through AddChildren. The compensation gain point is also exposed as the secondary
 * real value. The clip-flag source passed in is kept until disposal clears it.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public class CompensatedLineGainValueViewModel : ContainerViewModel, ISelectableRealValue, IHasGainCompensation
    {
        /// <summary>
        /// The clip-flag source is stored before the children are built, so it is set from
        /// construction until disposal.
        /// </summary>
        public CompensatedLineGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            SignalClipFlags = signalClipFlags;
            AddChildren(
                SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel(),
                CompensationGainPoint = new RealAssignerControlViewModel(),
                CompensatingTrim = new LabelDisplayViewModel()
            );
        }

        [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        [AssignableCompensatedAnalogueInputControl("Value", "LineGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        /// <summary>
        /// Returns the same instance as CompensationGainPoint rather than a separate control, so a
        /// change made through either property shows in both.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;

        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableCompensatedAnalogueInputControl("LineGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }
        [AssignableCompensatedAnalogueInputControl("LineGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The clip-flag reference is dropped only on explicit disposal, not when
                    // disposing is false.
                    SignalClipFlags = null;
                }
            }
            finally
            {
                // Sits in finally so base disposal still runs if anything in the try block throws.
                base.Dispose(disposing);
            }
        }
    }
}
