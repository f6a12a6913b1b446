using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Maps each stereo playback OutputSource to its left return number; the right return is always
    /// one higher, so Playback_5_6 reports returns 5 and 6.
    /// </summary>
    public static class OutputSourceHelpers
    {
        /// <summary>
        /// Set of playback OutputSources, organised as pairs of OutputSource to an 'odd' playback
        /// return number.  (We're actually reporting to a user the Left playback return number;
        /// Right is always the next return number, i.e. the even playback return number.)
        /// </summary>
        static readonly List<(OutputSource outputSourceLeft, int firstPlaybackReturnNumber)> s_outputSourcePlaybackReturnNumbersList =
            new List<(OutputSource outputSourceLeft, int firstPlaybackReturnNumber)>
            {
                (OutputSource.Playback_1_2, 1),
                (OutputSource.Playback_3_4, 3),
                (OutputSource.Playback_5_6, 5),
                (OutputSource.Playback_7_8, 7),
                (OutputSource.Playback_9_10, 9),
                (OutputSource.Playback_11_12, 11),
                (OutputSource.Playback_13_14, 13),
                (OutputSource.Playback_15_16, 15),
                (OutputSource.Playback_17_18, 17),
                (OutputSource.Playback_19_20, 19),
                (OutputSource.Playback_21_22, 21),
                (OutputSource.Playback_23_24, 23),
                (OutputSource.Playback_25_26, 25),
                (OutputSource.Playback_27_28, 27),
            };

        /// <summary>Dictionary-form of OutputSourcePlaybackReturnNumbers.</summary>
        static readonly Dictionary<OutputSource, int> s_outputSourcePlaybackReturnNumbers =
            s_outputSourcePlaybackReturnNumbersList
               .ToDictionary(curSourceAndFirstPlaybackNumber => curSourceAndFirstPlaybackNumber.outputSourceLeft,
                             curSourceAndPlaybackNumber => curSourceAndPlaybackNumber.firstPlaybackReturnNumber);

        /// <summary>
        /// Indexable lookup method for OutputSourcePlaybackReturnNumbers.
        /// Usual idom.
        /// </summary>
        /// <param name="outputSource"><see cref="OutputSource"/> to look up playback return numbers for to report to user, and to see if it's a Playback channel type</param>
        /// <param name="leftPlaybackReturnNumber">Emitted value, or 0 if <c>outputSource</c> is not the Left of a stereo Playback channel</param>
        /// <param name="rightPlaybackReturnNumber">Emitted value, or 0 if <c>outputSource</c> is not the Left of a stereo Playback channel</param>
        /// <returns>true iff <c>outputSource</c> is the Left of a stereo Playback channel</returns>
        public static bool GetPlaybackReturnNumbers(this OutputSource outputSource
                                                  , out int leftPlaybackReturnNumber
                                                  , out int rightPlaybackReturnNumber)
        {
            bool ret;
            // Only the listed left-of-pair sources succeed; any other OutputSource falls to the
            // zero branch.
            if(s_outputSourcePlaybackReturnNumbers.TryGetValue(outputSource, out leftPlaybackReturnNumber))
            {
                // Right return is derived rather than stored, so the table must keep odd left
                // numbers with the even partner next.
                rightPlaybackReturnNumber = leftPlaybackReturnNumber + 1;
                ret = true;
            }
            else
            {
                // Both outputs are zeroed on a miss, so callers can rely on 0 meaning "not a
                // playback return".
                rightPlaybackReturnNumber = leftPlaybackReturnNumber = 0;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Convenience property to get just the Left sources.
        /// </summary>
        public static IReadOnlyList<OutputSource> PlaybackReturnOutputSources
            { get; } =
                s_outputSourcePlaybackReturnNumbersList.Select(curSourceAndPlaybackNumber => curSourceAndPlaybackNumber.outputSourceLeft)
                                                       .ToList();
    }
}
