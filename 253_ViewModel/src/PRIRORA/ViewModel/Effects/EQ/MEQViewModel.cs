/*
 * Graphic equalizer variant that creates a DSP usage view model and adds it as a child, replacing
 * the null DspUsage its base constructor leaves.
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using NetworkTypes;
    using UIFramework;

    public sealed class MEQViewModel : GraphicEQViewModel
    {
        public MEQViewModel(
            EffectsRackType effectsRackType,
            int maxActiveBands)
            : base(effectsRackType, maxActiveBands)
        {
            this.AddChildren(this.DspUsage = new DspUsageViewModel());
        }
    }
}
