/*
 * Extension that picks the longest string from a sequence, asserting that the sequence and every
 * element are non-null.
 */
namespace PRIRORA.DspIO.Diagnostics
{
    using System.Linq;
    using UtilsLib;

    /// <summary>
    ///     Helper class for the DspIO namespace.
    /// </summary>
    public static class Helper
    {
        public static string Longest(this System.Collections.Generic.IEnumerable<string> strings)
        {
            PriroraAssert.Assert(strings != null);
            PriroraAssert.Assert(strings.ForAll(e => e != null));
            // OrderByDescending is stable, so a tie goes to the earliest string, and an empty
            // sequence yields null.
            return strings.OrderByDescending(e => e.Length).FirstOrDefault();
        }
    }
}
