using PRIRORA.NetworkTypes;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    ///     Local helpers to get the previous and next cue when you know the current cue's collection position
    /// </summary>
    public static class CueNavigatorValueEventArgsHelper
    {
        /// <summary>
        ///     Returns the previous cue in the list of cue data, taking SkipBypass into account
        /// </summary>
        /// <param name="cueData">Collection of cues and bypass state</param>
        /// <param name="posn">Position of cue from which to find the previous cue</param>
        /// <returns>Previous cue data, or null if there is no previous cue</returns>
        public static CueValueEventArgs GetPreviousCue( CueNavigatorValueEventArgs cueData, int posn )
        {
            // Steps backwards from posn and never returns the cue at posn itself. A posn of 0 or
            // below returns null at once.
            while( posn > 0 )
            {
                posn--;
                // When SkipBypass is set, cues flagged Skip are still returned, so the nearest cue
                // is taken whatever its flag.
                if( !cueData.CueList[ posn ].Skip || cueData.SkipBypass )
                {
                    return cueData.CueList[ posn ];
                }
            }

            return null;
        }

        /// <summary>
        ///     Returns the next cue in the list of cue data, taking SkipBypass into account
        /// </summary>
        /// <param name="cueData">Collection of cues and bypass state</param>
        /// <param name="posn">Position of cue from which to find the next cue</param>
        /// <returns>Next cue data, or null if there is no next cue</returns>
        public static CueValueEventArgs GetNextCue( CueNavigatorValueEventArgs cueData, int posn )
        {
            // Stops at the last index, so a posn at or past the end returns null. A negative posn
            // begins the search at index 0 or later.
            while( posn < cueData.CueList.Count - 1 )
            {
                posn++;
                // Same rule as for the previous cue: Skip only hides a cue while SkipBypass is
                // false.
                if( !cueData.CueList[ posn ].Skip || cueData.SkipBypass )
                {
                    return cueData.CueList[ posn ];
                }
            }

            return null;
        }
    }
}
