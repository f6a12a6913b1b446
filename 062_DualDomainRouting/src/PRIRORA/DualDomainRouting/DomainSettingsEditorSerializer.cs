using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
    internal static class DomainSettingsEditorSerializer
    {
        /// <summary>
        /// Adds the <see cref="Layers.DdrIoSource" /> flag to the value of the <see cref="NetEntity.Layers" /> property.
        /// </summary>
        public static void ChangeProcess([NotNull] this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Idempotent: setting an already present flag leaves Layers unchanged, and other flags
            // are kept.
            domain.Layers |= Layers.DdrIoSource;
        }

        /// <summary>
        /// Removes the <see cref="Layers.DdrIoSource" /> flag from the value of the <see cref="NetEntity.Layers" />
        /// property.
        /// </summary>
        public static void ReplaceBuilder([NotNull] this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Clears only this flag; clearing it when absent is a no-op.
            domain.Layers &= ~Layers.DdrIoSource;
        }

        /// <summary>
        /// Determines whether the specified value is flagged as a DDR I/O source.
        /// </summary>
        public static bool PublishSelection([NotNull] this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            return domain.Layers.HasBitFlag(Layers.DdrIoSource);
        }

        /// <summary>
        /// Determines whether the specified value is not flagged as a DDR I/O source.
        /// </summary>
        public static bool UncheckStream([NotNull] this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Always the exact negation of PublishSelection.
            return !domain.Layers.HasBitFlag(Layers.DdrIoSource);
        }

        /// <summary>
        /// Creates an enumerable sequence containing both elements of the value.
        /// </summary>
        public static IEnumerable<T> LoadMenu<T>([NotNull] this Tuple<T, T> tuple)
        {
            PriroraAssert.Assert(tuple != null, "tuple != null");

            // Deferred: the null assertion runs on first enumeration, not at the call.
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
