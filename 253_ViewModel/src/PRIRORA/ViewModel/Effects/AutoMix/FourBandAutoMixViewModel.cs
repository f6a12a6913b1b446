/*
 * Fixes the effect type to AutoGain4, which the base turns into four bands.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Effects.AutoMix
{
    public class FourBandAutoMixViewModel : AutoMixViewModel
    {
        public FourBandAutoMixViewModel() : base(EffectsRackType.AutoGain4)
        {
        }
    }
}
