/*
 * Extension methods that set, clear and test the Maintenance bit of a domain's Layers flags
 * without touching other bits, plus a helper that yields a two-item tuple as a sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal static class DomainMaintenanceExtensions
    {
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public static void EnterMaintenance(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // OR-ing sets the bit, so a second call has no further effect.
            domain.Layers |= Layers.Maintenance;
        }

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public static void ExitMaintenance(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // AND with the complement clears only Maintenance, and any other set bits stay set.
            domain.Layers &= ~Layers.Maintenance;
        }

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public static bool IsInMaintenance(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return domain.Layers.HasBitFlag(Layers.Maintenance);
        }

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public static bool IsNotInMaintenance(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return !domain.Layers.HasBitFlag(Layers.Maintenance);
        }

        public static IEnumerable<T> ToEnumerable<T>(this Tuple<T, T> tuple)
        {
            // As an iterator, this body runs lazily. The null check happens on the first MoveNext,
            // not when ToEnumerable is called, and the items come out as Item1 then Item2.
            PriroraAssert.Assert(tuple != null, "tuple != null");
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
