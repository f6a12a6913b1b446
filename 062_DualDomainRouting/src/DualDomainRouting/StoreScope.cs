/*
 * Extension helpers that set, clear and test the Hidden bit of a domain's Layers, leaving every
 * other layer bit untouched. LoadEditor and CopyResource return opposite results for the same
 * domain.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace DualDomainRouting
{
    internal static class StoreScope
    {
        public static void ProcessIcon(this Domain domain)
        {
            domain.Layers |= Layers.Hidden;
        }

        public static void JoinDirectory(this Domain domain)
        {
            domain.Layers &= ~Layers.Hidden;
        }

        public static bool LoadEditor(this Domain domain)
        {
            return domain.Layers.HasBitFlag(Layers.Hidden);
        }

        public static bool CopyResource(this Domain domain)
        {
            return !domain.Layers.HasBitFlag(Layers.Hidden);
        }

        /// <summary>
        /// The items are yielded lazily, Item1 first, so a null pair only throws once enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<T> CheckPath<T>(this Tuple<T, T> pair)
        {
            yield return pair.Item1;
            yield return pair.Item2;
        }

    }
}
