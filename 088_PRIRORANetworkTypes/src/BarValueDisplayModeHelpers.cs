using Options;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Chooses the encoder LED ring mode for a parameter from its DisplayAs and range.
    /// </summary>
    public static class BarValueDisplayModeHelpers
    {
        /// <summary>
        /// The single dot display mode to use: crossfade dot when the option for crossfading single dot LED rings is set,
        /// plain single dot otherwise.
        /// </summary>
        public static BarValueDisplayMode StandardSingleDotDisplayMode =>
                                            Options.Options.CrossfadeSingleDotLedRings
                                          ? BarValueDisplayMode.CrossfadeDot
                                          : BarValueDisplayMode.SingleDot;

        /// <summary>
        /// Looks up the right BarValueDisplayMode for a reported 'DisplayAs'.
        /// 
        /// This would be called BarValueDisplayModeForDisplayAs.  That name is probably too wordy.
        /// </summary>
        /// <param name="prepareArgs">PrepareArgs.  Always only ever called for PrepareArgs.PrepareMode.Show* values.</param>
        /// <param name="valueCentredOnMidPosition">Handles Orac Gain as a special case.</param>
        /// <returns>Bar display mode for the given PrepareArgs.DisplayAs value.</returns>
        public static BarValueDisplayMode GetBarValueDisplayMode(this PrepareEventArgs prepareArgs, out bool valueCentredOnMidPosition)
        {
            // Invalid output always turns the ring off, whatever the DisplayAs.
            BarValueDisplayMode ret;
            valueCentredOnMidPosition = false;
            if(prepareArgs.OutputValid != OutputValidity.OutputValid)
            {
                ret = BarValueDisplayMode.Off;
            }
            else
            {
            if(prepareArgs is RealPrepareEventArgs rpeaLfam)
            {
                // Centred means a symmetric range such as -12..+12 with a linear or symmetric
                // scale, or a skew of exactly 1.0; e.g. -12..+20 is not centred.
                valueCentredOnMidPosition = rpeaLfam.TravelMin.ApproximatelyEquals(rpeaLfam.TravelMax * -1.0) && (
                             rpeaLfam.MappingScale == 0
                             || rpeaLfam.MappingScale == ScaleType.SymmetricSkew
                             || rpeaLfam.MappingScale == ScaleType.Skew && rpeaLfam.Skew == 1.0);
                // This switch only handles real-valued parameters; other argument types use the
                // DAW encoder branch below.
                switch (prepareArgs.DisplayAs)
                {
                    // Oracle ignores the centred test for gain and always uses the single dot
                    // mode.
                    case DisplayAs.DisplayAsGain:
                        // In Oracle "gain" is slightly different, and thus we want the same mode for all gains.
                        if(Options.Options.IsOracleFamily)
                        {
                            ret = StandardSingleDotDisplayMode;
                        }
                        // Gain can take two modes, depending whether the range is centered or not
                        else if(valueCentredOnMidPosition)
                            ret = BarValueDisplayMode.BarFromCentre;
                        else
                            ret = BarValueDisplayMode.BarFromLeft;

                        break;

                    // Inverted travel mirrors the fill direction; gate threshold below uses the
                    // opposite sense to compressor threshold.
                    case DisplayAs.DisplayAsCompThreshold:
                            ret = rpeaLfam.TravelInverted ? BarValueDisplayMode.BarFromRight : BarValueDisplayMode.BarFromLeft;
                            break;

                        case DisplayAs.DisplayAsGateThreshold:
                            ret = rpeaLfam.TravelInverted ? BarValueDisplayMode.BarFromLeft : BarValueDisplayMode.BarFromRight;
                            break;

                        case DisplayAs.DisplayAsPanDepth:
                        // Pan depth is handled as left-right
                        case DisplayAs.DisplayAsPercent:
                        case DisplayAs.DisplayAsIntReal:
                        case DisplayAs.DisplayAsReal:
                        // These values all take the same mode
                        case DisplayAs.DisplayAsPanHeight:
                        case DisplayAs.DisplayAsRatio:
                            ret = BarValueDisplayMode.BarFromLeft;
                            break;

                        // These two values use audio levels on Oracle, single dot or crossfade dot otherwise
                        case DisplayAs.DisplayAsHpfFreq:
                        // On Oracle HPF fills from the right and LPF from the left; other families
                        // use the single dot.
                        case DisplayAs.DisplayAsLpfFreq:
                            ret = Options.Options.IsOracleFamily
                                ? prepareArgs.DisplayAs == DisplayAs.DisplayAsHpfFreq
                                      ? BarValueDisplayMode.BarFromRight
                                      : BarValueDisplayMode.BarFromLeft
                                : StandardSingleDotDisplayMode;
                            break;

                        // Family order matters: Oracle is tested first, then broadcast or live,
                        // and anything else gets the single dot.
                        case DisplayAs.DisplayAsQ:
                            ret = Options.Options.IsOracleFamily
                                ? BarValueDisplayMode.BarFromRight
                                : Options.Options.IsBroadcastFamily || Options.Options.IsLiveFamily
                                ? BarValueDisplayMode.BarFromRight
                                : StandardSingleDotDisplayMode;
                            break;

                        // From negative maximum to positive maximum 
                        case DisplayAs.DisplayAsPanWidth:
                            ret = BarValueDisplayMode.InvertibleSpreadFromCentre;
                            break;

                        case DisplayAs.DisplayAsLedRingTest:
                            ret = BarValueDisplayMode.TestMode;
                            break;

                        // Any DisplayAs not listed falls back to the single dot or crossfade dot
                        // mode, chosen by option.
                        default:
                            ret = StandardSingleDotDisplayMode;
                            break;
                    }
                }
                else
                {
                    // Non-real arguments show a bitfield only for DAW encoders and are off
                    // otherwise.
                    if(prepareArgs.DisplayAs == DisplayAs.DisplayAsDawEncoder)
                        ret = BarValueDisplayMode.Bitfield;
                    else
                        ret = BarValueDisplayMode.Off;
                }
            }
            return ret;
        }
    }
}
