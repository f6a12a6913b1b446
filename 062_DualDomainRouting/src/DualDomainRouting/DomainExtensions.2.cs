using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// Provides extensions for <see cref="Domain"/> instances.
    /// </summary>
    internal static class DomainExtensions
    {
        #region Public Static Methods

        /// <summary>
        /// Registers the specified <see cref="Domain"/>.
        /// </summary>

        public static void Register(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Only the UserApplicationManaged bit is set; other layer flags are kept. Calling this
            // twice changes nothing further.
            domain.Layers |= Layers.UserApplicationManaged;
        }

        /// <summary>
        /// Unregisters the specified <see cref="Domain"/>.
        /// </summary>

        public static void Unregister(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Only the UserApplicationManaged bit is cleared, leaving other layer flags as they
            // were.
            domain.Layers &= ~Layers.UserApplicationManaged;
        }

        /// <summary>
        /// Indicates if the specified <see cref="Domain"/> is registered with the user application.
        /// </summary>

        public static bool IsRegistered(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            return domain.Layers.HasBitFlag(Layers.UserApplicationManaged);
        }

        /// <summary>
        /// Indicates if the specified <see cref="Domain"/> is not registered with the user application.
        /// </summary>

        public static bool IsUnregistered(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            // Always the negation of IsRegistered for the same domain.
            return !domain.Layers.HasBitFlag(Layers.UserApplicationManaged);
        }

        /// <summary>
        /// Enumerates the specified <see cref="Tuple{T,T}" />
        /// </summary>

        public static IEnumerable<T> Enumerate<T>(this Tuple<T, T> tuple)
        {
            PriroraAssert.Assert(tuple != null, "tuple != null");

            // Yields Item1 then Item2, even when either is null; only the tuple itself is asserted
            // non-null.
            yield return tuple.Item1;
            yield return tuple.Item2;
        }

        #endregion
    }
}
