namespace DualDomainRouting
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;

    internal static class DomainExtensions
    {
        /// <summary>
        /// Marks the given <c>DomainBase</c> for publication.
        /// </summary>
        /// <param name="domain">The <c>DomainBase</c>.</param>
        public static void MarkForPublication(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Publication state is held only in the NotShown layer bit; other layer bits are left
            // untouched.
            domain.Layers |= Layers.NotShown;
        }

        /// <summary>
        /// Unmarks the given <c>DomainBase</c> for publication.
        /// </summary>
        /// <param name="domain">The <c>DomainBase</c>.</param>
        public static void UnmarkForPublication(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Clears just the NotShown bit, so unmarking a domain that was never marked changes
            // nothing.
            domain.Layers &= ~Layers.NotShown;
        }

        /// <summary>
        /// Determines whether the domain is marked for publication.
        /// </summary>
        /// <param name="domain">The <c>DomainBase</c> to test.</param>
        public static bool IsMarkedForPublication(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return domain.Layers.HasBitFlag(Layers.NotShown);
        }

        /// <summary>
        /// Determines whether the domain is not marked for publication.
        /// </summary>
        /// <param name="domain">The <c>DomainBase</c> to test.</param>
        public static bool IsNotMarkedForPublication(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Exact complement of IsMarkedForPublication; both read the same single bit.
            return domain.Layers.HasBitFlag(Layers.NotShown) == false;
        }

        /// <summary>
        /// Yields Item1 then Item2 lazily, so the null assertion runs only when enumeration starts,
        /// not when this method is called.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this Tuple<T, T> o)
        {
            PriroraAssert.Assert(o != null, "tuple != null");
            yield return o.Item1;
            yield return o.Item2;
        }
    }
}
