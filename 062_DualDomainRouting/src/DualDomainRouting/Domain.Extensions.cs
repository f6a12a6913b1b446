namespace DualDomainRouting
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides methods for managing virtual tie line configuration.
    /// </summary>
    internal static class DomainLayerExtensions
    {
        /// <summary>
        /// Configures a domain as a Dante virtual tie line.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public static void ConfigureAsVirtualTieLine(this Domain domain)
        {
            // The DualDomain layer bit marks a domain as a virtual tie line. Other layer bits are
            // kept.
            PriroraAssert.Assert(domain != null, "domain != null");
            domain.Layers |= Layers.VirtualTieLines;
        }

        /// <summary>
        /// Configures a domain as a Dante dual domain routing channel.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public static void ConfigureAsDualDomain(this Domain domain)
        {
            // A dual domain channel is the absence of the DualDomain bit, so clearing that bit is
            // all this does.
            PriroraAssert.Assert(domain != null, "domain != null");
            domain.Layers &= ~Layers.VirtualTieLines;
        }

        /// <summary>
        /// Checks if domain is configured as a Dante virtual tie line.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns><see langword="true"/> if domain is configured as a Dante virtual tie line.</returns>
        public static bool IsVirtualTieLine(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // This test and IsDualDomainChannel are exact opposites. Every domain is exactly one
            // of the two.
            return domain.Layers.HasBitFlag(Layers.VirtualTieLines);
        }

        /// <summary>
        /// Checks if domain is configured as an AoIP device.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns><see langword="true"/> if domain is configured as an AoIP device.</returns>
        public static bool IsDualDomainChannel(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return !domain.Layers.HasBitFlag(Layers.VirtualTieLines);
        }

        /// <summary>
        /// Iterates tuple.Item1 and tuple.Item2.
        /// </summary>
        /// <typeparam name="T">The type of the tuple's items.</typeparam>
        /// <param name="tuple">The tuple.</param>
        /// <returns>The tuple's items.</returns>
        public static IEnumerable<T> EnumerateItems<T>(this Tuple<T, T> tuple)
        {
            // The enumeration is deferred, so this assert runs on the first MoveNext, not when the
            // method is called.
            PriroraAssert.Assert(tuple != null, "tuple != null");

            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
}
