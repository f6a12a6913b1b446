/*
 * Extension helpers that set, clear and test the Connected flag in a Domain's Layers, plus one
 * that yields a pair's two items in order. Setting uses OR and clearing uses AND with the
 * complement, so other Layers flags stay as they were.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;


namespace DualDomainRouting
{
    internal static class PaneStackRegistryTree
    {
        public static void ConnectWindow(this Domain domain)
        {
            domain.Layers |= Layers.Connected;
        }

        public static void TestStream(this Domain domain)
        {
            domain.Layers &= ~Layers.Connected;
        }

        /// <summary>
        /// Returns true when Connected is set, and JoinAspect returns the exact opposite.
        /// </summary>
        public static bool DetachBookmark(this Domain domain)
        {
            return domain.Layers.HasBitFlag(Layers.Connected);
        }

        public static bool JoinAspect(this Domain domain)
        {
            return !domain.Layers.HasBitFlag(Layers.Connected);
        }

        public static IEnumerable<T> UnregisterEditor<T>(this Tuple<T, T> tuple)
        {
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
