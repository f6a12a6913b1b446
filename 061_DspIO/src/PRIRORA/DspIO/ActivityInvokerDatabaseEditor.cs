/*
 * Turns DSP I/O name pairs into printable lines, one per distinct domain name, listing every
 * routable leg that shares that name.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;
using PRIRORA.SolraLor; using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Collections helpers for merging DSP I/O name pairs that share a domain.
    /// </summary>
    internal static class ActivityInvokerDatabaseEditor
    {
        #region Collections Helpers

        /// <summary>
        /// Lines come out in order of each name's first appearance; for [A "x"], [B "y"], [C "x"]
        /// it yields A "x" C, then B "y".
        /// </summary>
        internal static IEnumerable<string> ExtractControl<T>(this IList<PackageScopeDatabaseEditor<T>> pairs)
            where T : class, PRIRORA.RoutingEngine.IO.IRoutable
        {
            // Later duplicates are removed from this copy, so the caller's list stays unchanged.
            var items = new List<PackageScopeDatabaseEditor<T>>(pairs);
            int i = 0;
            while (i < items.Count)
            {
                string line = items[i].DspObject.ToString() + " \"" + items[i].DomainName + "\"";
                int other = i + 1;
                while (other < items.Count)
                {
                    if (items[other].DomainName.Equals(items[i].DomainName))
                    {
                        line = line + " " + items[other].DspObject;
                        // The index is not advanced after a removal, because the next candidate
                        // has shifted into the same slot.
                        items.RemoveAt(other);
                    }
                    else
                    {
                        other++;
                    }
                }
                yield return line;
                i++;
            }
        }

        #endregion
    }
}
