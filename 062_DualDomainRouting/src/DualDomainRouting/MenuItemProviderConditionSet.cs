using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using static PRIRORA.UtilsLib.PriroraAssert;

namespace DualDomainRouting
{
    /// <summary>
    /// Extension methods handling the emulator layer of domains.
    /// </summary>
    internal static class MenuItemProviderConditionSet
    {
        /// <summary>
        /// Marks the callee as an emulator.
        /// </summary>
        /// <param name="domain">
        /// The callee.
        /// </param>
        public static void HideEmulator(this Domain domain)
        {
            Assert(domain != null, "domain != null");

            // Only the emulator bit is set; other layer bits are kept.
            domain.Layers |= Layers.Emulator;
        }

        /// <summary>
        /// Unmarks the callee as an emulator.
        /// </summary>
        /// <param name="domain">
        /// The callee.
        /// </param>
        public static void PublishAssistant(this Domain domain)
        {
            Assert(domain != null, "domain != null");

            // Only the emulator bit is cleared; other layer bits are kept.
            domain.Layers &= ~Layers.Emulator;
        }

        /// <summary>
        /// Determines whether the callee is an emulator.
        /// </summary>
        /// <param name="domain">
        /// The callee.
        /// </param>
        /// <returns>
        /// Whether the callee is an emulator.
        /// </returns>
        public static bool DeleteStore(this Domain domain)
        {
            Assert(domain != null, "domain != null");

            return domain.Layers.HasBitFlag(Layers.Emulator);
        }

        /// <summary>
        /// Determines whether the callee isn't an emulator.
        /// </summary>
        /// <param name="domain">
        /// The callee.
        /// </param>
        /// <returns>
        /// Whether the callee isn't an emulator.
        /// </returns>
        public static bool AttachDialog(this Domain domain)
        {
            Assert(domain != null, "domain != null");

            return !domain.Layers.HasBitFlag(Layers.Emulator);
        }

        /// <summary>
        /// Enumerates the ordered elements of the callee.
        /// </summary>
        /// <typeparam name="T">
        /// The callee element type.
        /// </typeparam>
        /// <param name="tuple">
        /// The callee.
        /// </param>
        /// <returns>
        /// The ordered elements of the callee.
        /// </returns>
        public static IEnumerable<T> DeployCommand<T>(
            this Tuple<T, T> tuple)
        {
            Assert(tuple != null, "tuple != null");
            // Item1 always comes before Item2; the null check runs only when enumeration starts,
            // because this is an iterator.
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
