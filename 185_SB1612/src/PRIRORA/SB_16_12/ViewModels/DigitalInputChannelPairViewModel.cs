/*
 * Represents two neighbouring digital input channels as one pair with a single SrcInput LED
 * switch, which is the only child it registers. The two channels are kept by reference only, and
 * DigitalChannelsViewModel adds them as its own children. Enabled is always true. Index is set by
 * the creator and identifies the pair within the DigitalInputPair. scope prefix.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("DigitalInputPair.")]
    public class DigitalInputChannelPairViewModel : ContainerViewModel, IInputChannelPairVm
    {
        public DigitalInputChannelPairViewModel(IChannelVm first, IChannelVm second)
        {
            AddChildren(SrcInput = new LedSwitchAssignerControlViewModel());

            First = first;
            Second = second;
        }

        public bool Enabled => true;

        [ScopeIndexSpecifierProperty]
        public int Index { get; set; }

        [AssignableControl("SrcInput", "SB_16_12.ChannelSwitch.SrcInput")]
        public LedSwitchAssignerControlViewModel SrcInput { get; private set; }

        public IChannelVm First { get; private set; }

        public IChannelVm Second { get; private set; }
    }
}
