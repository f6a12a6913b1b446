#region header

using System;
using System.Linq;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    public static class TimecodeSourceNamesHelper
    {
        /// <summary>
        /// True for zero as well as for single flags, because 0 &amp; -1 is 0.
        /// </summary>
        public static bool HasSingleValue(this TimecodeSourceNames frameRate)
        {
            // The only enums that have single values have values equal to a power of 2, so Bitwise & will return zero for all
            // these values

            int requestedValueNum = (int) frameRate;

            return (requestedValueNum & (requestedValueNum - 1)) == 0;
        }

        public static bool HasValue(this TimecodeSourceNames frameRate, TimecodeSourceNames requestedValue)
        {
            // True only when every flag in requestedValue is set. An empty requestedValue always
            // passes.
            return (requestedValue & frameRate) == requestedValue;
        }

        /// <summary>
        /// A source is accepted only if it equals one defined enum member and is included in
        /// allowedSources.
        /// </summary>
        public static bool ValidSourceToSet(this TimecodeSourceNames sourceToCheck, TimecodeSourceNames allowedSources)
        {
            // is the requested thing a valid timecode source?

            var validSources = (int[]) Enum.GetValues(typeof(TimecodeSourceNames));

            // Combined flags that are not themselves declared members are rejected here.
            if (!validSources.Contains((int) sourceToCheck))
                return false;

            // is it unique to this domain?

            if (!allowedSources.HasValue(sourceToCheck))
                return false;

            return true;
        }
    }
}
