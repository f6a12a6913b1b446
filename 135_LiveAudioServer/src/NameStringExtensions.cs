/*
 * Shortens a display name according to option flags. It turns dots into spaces, turns
 * "(Compensated)" into "(Comp)" and drops a trailing " M". The flag test requires every bit of the
 * tested option.
 */
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    public static class NameStringExtensions
    {
        public static string ApplyNameOptions(this string name, NameOptions options)
        {
            if (options.HasOption(NameOptions.HideDotsInNames))
            {
                name = name.Replace('.', ' ');
            }
            if (options.HasOption(NameOptions.HideLatencyCompensationInfo))
            {
                name = name.Replace("(Compensated)", "(Comp)");
            }
            if (options.HasOption(NameOptions.HideDanteDeviceMarker))
            {
                // Only a trailing space-M is removed: "Stage M" becomes "Stage", while "StageM" is
                // left unchanged.
                if (name.EndsWith(" M"))
                {
                    name = name.Remove(name.Length - 2, 2);
                }
            }
            return name;
        }

        public static bool HasOption(this NameOptions options, NameOptions option)
        {
            // A combined option needs all of its bits set, and a zero-valued option always yields
            // true.
            return (options & option) == option;
        }
    }
}
