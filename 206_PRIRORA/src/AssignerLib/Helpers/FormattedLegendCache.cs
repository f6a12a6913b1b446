/*
 * Formats a fixed set of template strings with caller-supplied parameters and keeps each resulting
 * array, so repeated calls return the same array object. The key is built from only the first and
 * second parameters, so GetLegends("A", 1, "x") followed by GetLegends("A", 1, "y") returns the
 * legends formatted with "x" both times. At least one parameter is required, because the key reads
 * index 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AssignerLib.Helpers
{
    /// <summary>
    /// Class to handle caching of legends.
    /// </summary>
    public class FormattedLegendCache
    {
        private readonly string[] m_templateFormatStrings;
        private readonly Dictionary<LegendsCacheKey, string[]> m_cache = new Dictionary<LegendsCacheKey, string[]>();

        /// <summary>
        /// Create the cache with the supplied template format strings.
        /// </summary>
        /// <param name="templateFormatStrings">The singleton supplied format strings.</param>
        public FormattedLegendCache(string[] templateFormatStrings)
        {
            m_templateFormatStrings = templateFormatStrings;
        }

        /// <summary>
        /// Gets the legends formatted with the supplied parameters, cached by the first two parameters.
        /// </summary>
        /// <param name="formatParameters">The format parameters.</param>
        /// <returns>The formatted legends.</returns>
        public string[] GetLegends(params object[] formatParameters)
        {
            var variableParameters = new ClosureVariableParameters {formatParameters = formatParameters};

            // A single parameter gives a key with null as its second part, so GetLegends("A") and
            // GetLegends("A", null) share one entry.
            var cacheKey = new LegendsCacheKey(variableParameters.formatParameters[0], variableParameters.formatParameters.Length > 1 ? variableParameters.formatParameters[1] : null);
            string[] legends;
            if (!m_cache.TryGetValue(cacheKey, out legends))
            {
                // Each template is formatted with the whole parameter array, so templates may
                // refer to parameters beyond the two in the key.
                legends = m_templateFormatStrings.Select(variableParameters.PassAssignableState).ToArray();
                m_cache.Add(cacheKey, legends);
            }
            return legends;
        }

        private class LegendsCacheKey
        {
            private readonly object m_param0;
            private readonly object m_param1;

            public LegendsCacheKey(object param0, object param1)
            {
                m_param0 = param0;
                m_param1 = param1;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                var key = obj as LegendsCacheKey;
                // The static Equals handles nulls and value equality of boxed values, so two keys
                // built from separate boxed 1s match.
                return key != null && BackgroundPartialClear(key);
            }

            private bool BackgroundPartialClear(LegendsCacheKey other)
            {
                return Equals(m_param0, other.m_param0) && Equals(m_param1, other.m_param1);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Null parts hash as 0, and the first hash is scaled before xor so swapped
                    // pairs differ: hashes 5 and 2 give 5*397 ^ 2 = 1987.
                    return ((m_param0 != null ? m_param0.GetHashCode() : 0) * 397) ^ (m_param1 != null ? m_param1.GetHashCode() : 0);
                }
            }
        }
        /// <summary>
        /// Holds the parameter array so that a single method can be passed to Select and format
        /// every template with it.
        /// </summary>
        private sealed class ClosureVariableParameters
        {
            public object[] formatParameters;
            internal string PassAssignableState(string templateFormatString)
            {
                return string.Format(templateFormatString, formatParameters);
            }
        }
    }
}
