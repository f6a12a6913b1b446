/*
 * Groups the mic-gain controls of one compensated input channel: a select switch, the gain value,
 * a compensation gain point and a compensating trim label. Each is created once in the constructor
 * and added as a child. The secondary real value is simply the compensation gain point. A
 * clip-flag source is held alongside them and cleared on disposal.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public class CompensatedMicGainValueViewModel : ContainerViewModel, ISelectableRealValue, IHasGainCompensation
    {

        public CompensatedMicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Stores the caller's clip-flag source as given.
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

        [AssignableCompensatedAnalogueInputControl("Value","MicGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }
        /// <summary>
        /// Aliases CompensationGainPoint, so both properties always refer to one control object.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => CompensationGainPoint;
        public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

        [AssignableCompensatedAnalogueInputControl("MicGainCompensationPoint")]
        public RealAssignerControlViewModel CompensationGainPoint { get; private set; }
        [AssignableCompensatedAnalogueInputControl("MicGainCompensatingTrim")]
        public LabelDisplayViewModel CompensatingTrim { get; private set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Releases the clip-flag reference only when disposing is true.
                    SignalClipFlags = null;
                }
            }
            finally
            {
                // The finally block guarantees the base class disposes its part even if the try
                // block throws.
                base.Dispose(disposing);
            }
        }
    }
}
