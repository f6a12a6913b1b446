/*
 * Twelve-band variant that also exposes its bands as two display groups of at most eight.
 */
using System.Linq;

namespace PRIRORA.ViewModel.Effects.AutoMix
{
    using NetworkTypes;

    public class TwelveBandAutoMixViewModel : AutoMixViewModel
    {
        public const int BandGroupSize = 8;

        public TwelveBandAutoMixViewModel() : base(EffectsRackType.AutoGain12)
        {
        }

        public BandViewModel[] Bands1To8 { get { return Bands.Take(BandGroupSize).ToArray(); } }
        /// <summary>
        /// On twelve bands, Skip(8).Take(8) returns only the remaining four, bands 9 to 12.
        /// </summary>
        public BandViewModel[] Bands9To12 { get { return Bands.Skip(BandGroupSize).Take(BandGroupSize).ToArray(); } }
    }
}
