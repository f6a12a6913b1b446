/*
 * Formats a fixed set of template strings with caller-supplied parameters and keeps each resulting
 * legend array for reuse. GetLegends builds a CacheKey from the first one or two parameters, and
 * formats every template only when that key has no entry yet. CacheKey supplies the value equality
 * and hashing that the dictionary lookup relies on.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRIRORA.AssignerLib.Helpers
{
    public class FormattedLegendCache
    {
        private readonly string[] formatStrings;
        private readonly Dictionary<CacheKey, string[]> cache = new Dictionary<CacheKey, string[]>();

        public FormattedLegendCache(string[] templateFormatStrings)
        {
            formatStrings = templateFormatStrings;
        }

        public string[] GetLegends(params object[] formatParameters)
        {
            // An empty parameter array throws here. With a single parameter the second key slot is
            // null, and parameters after the second are not part of the key.
            var key = new CacheKey(formatParameters[0], formatParameters.Length > 1 ? formatParameters[1] : null);
            string[] legends;
            if (!cache.TryGetValue(key, out legends))
            {
                legends = formatStrings.Select(format => string.Format(CultureInfo.CurrentCulture, format, formatParameters)).ToArray();
                cache.Add(key, legends);
            }
            return legends;
        }

        private class CacheKey
        {
            private readonly object first;
            private readonly object second;

            public CacheKey(object first, object second)
            {
                this.first = first;
                this.second = second;
            }

            public override bool Equals(object obj)
            {
                if (this == obj)
                {
                    return true;
                }

                var other = obj as CacheKey;
                if (other == null)
                {
                    return false;
                }
                return IsEqualTo(other);
            }

            private bool IsEqualTo(CacheKey other)
            {
                // The static object.Equals treats two null slots as equal, so one-parameter calls
                // with the same first value match.
                return Equals(first, other.first) && Equals(second, other.second);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Example: hashes 3 and 5 give (3*397)^5 = 1191^5 = 1186. The unchecked block
                    // makes the multiplication wrap rather than throw under checked compilation.
                    return ((first != null ? first.GetHashCode() : 0) * 397) ^ (second != null ? second.GetHashCode() : 0);
                }
            }
        }
    }
}
