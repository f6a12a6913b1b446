/*
 * Maps a CueManagerMode to display text, choosing between two naming sets by reading
 * Options.Options.IsBroadcastFamily on every call. The broadcast set calls Concert mode "Show".
 * ToDescription gives one name and ToLegends gives short and long forms.
 */
namespace PRIRORA.NetworkTypes
{
    public static class CueManagerModeHelper
    {
        public static string ToDescription(this CueManagerMode cueManagerMode)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                switch (cueManagerMode)
                {
                    case CueManagerMode.Concert:
                        return "Show";
                    case CueManagerMode.Hybrid:
                        return "Hybrid";
                    // Theatre and any other value, including values with no named member, fall
                    // through to here.
                    default:
                        return "Theatre";
                }
            }

            switch (cueManagerMode)
            {
                case CueManagerMode.Concert:
                    return "Concert";
                case CueManagerMode.Hybrid:
                    return "Hybrid";
                default:
                    return "Theatre";
            }
        }

        /// <summary>
        /// Returns a new array on each call, with the short form first, so a caller can change it
        /// without affecting later calls; Hybrid gives {"Hybr", "Hybrid"} in both sets.
        /// </summary>
        public static string[] ToLegends(this CueManagerMode cueManagerMode)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                switch (cueManagerMode)
                {
                    case CueManagerMode.Concert:
                        // This is the only one-entry result, since "Show" is already short; every
                        // other case returns two strings.
                        return new[] {"Show"};
                    case CueManagerMode.Hybrid:
                        return new[] {"Hybr", "Hybrid"};
                    default:
                        return new[] {"Thtr", "Theatre"};
                }
            }

            switch (cueManagerMode)
            {
                case CueManagerMode.Concert:
                    return new[] { "Cnrt", "Concert" };
                case CueManagerMode.Hybrid:
                    return new[] { "Hybr", "Hybrid" };
                default:
                    return new[] { "Thtr", "Theatre" };
            }
        }
    }
}
