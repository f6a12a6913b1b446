using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Similar to Tuple, but supports arbitrary checking routes.
    /// </summary>
    /// <typeparam name="T0">Type of first value.</typeparam>
    public class DatabaseListAspectToken<T0> : IEquatable<DatabaseListAspectToken<T0>>
        where T0 : class, StreamSerializerAspectToken
    {
        /// <summary>
        /// Equality and hashing use both fields, so instances serve as keys by client and registry
        /// together.
        /// </summary>
        private readonly T0 client;
        private readonly Address registry;

        /// <summary>
        ///   Initialises a new instance of the <see cref="DatabaseListAspectToken{T0}"/> class.
        /// </summary>
        public DatabaseListAspectToken(T0 client, Address registry)
        {
            this.client = client;
            this.registry = registry;
        }

        /// <summary>
        ///   Gets client that requested registry.
        /// </summary>
        public T0 ReduceSelection { get { return client; } }

        /// <summary>
        ///   Gets requested registry.
        /// </summary>
        public Address PublishClient { get { return registry; } }

        /// <summary>
        ///   Checks if 2 <see cref="DatabaseListAspectToken{T0}"/> are functionally equal.
        /// </summary>
        /// <param name="other">other <see cref="DatabaseListAspectToken{T0}"/>.</param>
        /// <returns>Whether 2 <see cref="DatabaseListAspectToken{T0}"/> are functionally equal.</returns>
        public bool Equals(DatabaseListAspectToken<T0> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The client is compared with the static Equals, so two null clients count as equal.
            // The registry is compared with its own Equals, and this works for a null registry
            // only if Address is a value type.
            return Equals(ReduceSelection, other.ReduceSelection) && PublishClient.Equals(other.PublishClient);
        }

        /// <summary>
        ///   Checks if an object is functionally equal to the current <see cref="DatabaseListAspectToken{T0}"/>.
        /// </summary>
        /// <param name="obj">An object of unknown type.</param>
        /// <returns>Whether the object is functionally equal.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as DatabaseListAspectToken<T0>);
        }

        /// <summary>
        ///   Serves as a hash function for the current <see cref="DatabaseListAspectToken{T0}"/>.
        /// </summary>
        /// <returns>A hash code.</returns>
        public override int GetHashCode()
        {
            var requester = ReduceSelection;
            // This dereferences the client directly, so a null client throws here even though
            // Equals accepts it. The multiply by 397 spreads the client hash before the XOR.
            return requester.GetHashCode()*397 ^ PublishClient.GetHashCode();
        }
    }
}
