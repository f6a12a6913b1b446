/*
 * Groups a channel's microphone controls, which are a phantom power switch, a gain label and a
 * gain section, and registers all three as children under the "Mic." scope prefix. The gain
 * section is exposed as the assignable component "Gain", so its own tagged controls are nested
 * beneath it. Phantom power is assigned as "MP8R.PhantomPower".
 */
using PRIRORA.BrineLinStageBox.ViewModels.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    [ScopeNamePrefix("Mic.")]
    public class InputChannelMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
    {
        readonly ISelectableRealValue gain;
        readonly ValueDisplayStringViewModel gainLabel;
        readonly LedSwitchAssignerControlViewModel phantomPower;

        public InputChannelMicViewModel()
        {
            AddChildren(new ViewModel[]
            {
                phantomPower = new LedSwitchAssignerControlViewModel(),
                gainLabel = new ValueDisplayStringViewModel(),
                (gain = new InputChannelMicGainViewModel()) as InputChannelMicGainViewModel
            });
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain => gain;

        public ValueDisplayStringViewModel GainLabel => gainLabel;

        [MP8R_AssignableParameter("PhantomPower")]
        public LedSwitchAssignerControlViewModel PhantomPower => phantomPower;
    }
}
