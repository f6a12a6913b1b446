/*
 * Extension methods that read and change the ForDeployment bit of a Domain's Layers flags, plus a
 * helper that enumerates both items of a same-typed pair.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal static class DeploymentLayersExtensions
    {
        public static void MarkForDeployment(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Setting the bit with OR is idempotent and leaves every other layer bit unchanged.
            domain.Layers |= Layers.ForDeployment;
        }
        public static void UnmarkForDeployment(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Clearing the bit with AND NOT removes only ForDeployment, so the other layer bits
            // survive.
            domain.Layers &= ~Layers.ForDeployment;
        }

        public static bool IsMarkedForDeployment(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return domain.Layers.HasBitFlag(Layers.ForDeployment);
        }

        public static bool IsNotMarkedForDeployment(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return !domain.Layers.HasBitFlag(Layers.ForDeployment);
        }

        // Convenient access to each item in the Tuple:
        public static IEnumerable<T> Items<T>(this Tuple<T, T> tuple)
        {
            // This is an iterator, so the assertion runs on the first MoveNext and not when Items
            // is called.
            PriroraAssert.Assert(tuple != null, "tuple != null");
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
