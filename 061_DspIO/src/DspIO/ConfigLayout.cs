/*
 * Returns the longest string, the first one on ties, or null when empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace DspIO
{
    public static class ConfigLayout
    {
        public static string Longest(this IEnumerable<string> values) { return values.OrderByDescending(value => value.Length).FirstOrDefault(); }
    }
}
