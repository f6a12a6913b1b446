/*
 * Fixes the effect type to AutoGain8, which the base turns into eight bands.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Effects.AutoMix
{
    public class EightBandAutoMixViewModel : AutoMixViewModel
    {
        public EightBandAutoMixViewModel() : base(EffectsRackType.AutoGain8)
        {
        }
    }
}
