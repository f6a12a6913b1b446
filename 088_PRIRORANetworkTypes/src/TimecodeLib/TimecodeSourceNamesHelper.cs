using System;
using System.Linq;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    public static class TimecodeSourceNamesHelper
    {
        /// <summary>
        /// Checks to see if timecode source enum has a single value.
        /// </summary>
        /// <param name="frameRate">TimecodeSourceName enum</param>
        /// <returns>True if enum has a single timecode source</returns>
        public static bool HasSingleValue(this TimecodeSourceNames frameRate)
        {
            // Zero also counts as a single value, as for eFrameRate.
            return (frameRate & (frameRate - 1)) == 0;
        }

        /// <summary>
        /// Checks to see if timecode source enum has the requested value.
        /// </summary>
        /// <param name="frameRate">TimecodeSourceName enum</param>
        /// <param name="requestedValue">TimecodeSourceName enum holding a single value to check against</param>
        /// <returns>True if enum has the requested value</returns>
        public static bool HasValue(this TimecodeSourceNames frameRate, TimecodeSourceNames requestedValue)
        {
            return (requestedValue & frameRate) == requestedValue;
        }

        /// <summary>
        /// Checks to see if the TimecodeSource to be set is a valid source
        /// </summary>
        /// <param name="sourceToCheck">The timecode source to check for validity</param>
        /// <param name="allowedSources">The list of valid timecode sources</param>
        /// <returns>True if the source to be set is valid, False if not</returns>
        public static bool ValidSourceToSet(this TimecodeSourceNames sourceToCheck, TimecodeSourceNames allowedSources)
        {
            // Rejects values that are not a defined single member, such as combinations or unknown
            // numbers, before the bit test.
            if (!((int[])Enum.GetValues(typeof(TimecodeSourceNames))).Contains((int)sourceToCheck))
            {
                return false;
            }

            // The source must be among the allowed flags.
            if (!allowedSources.HasValue(sourceToCheck))
            {
                return false;
            }

            return true;
        }
    }
}
