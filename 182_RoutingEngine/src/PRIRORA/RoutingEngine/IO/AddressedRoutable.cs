/*
 * Pairs a routable with the address it sits at and gives the pair value equality, so two
 * separately built pairs for the same routable and address compare equal and hash alike. The
 * routable must be a reference type implementing IRoutable. Both parts are fixed at construction.
 */
using System;

namespace PRIRORA.RoutingEngine.IO
{
    public class AddressedRoutable<TRoutable> : IEquatable<AddressedRoutable<TRoutable>> where TRoutable : class, IRoutable
    {
        private readonly TRoutable _routable;
        private readonly SolraLor.Address _address;

        public AddressedRoutable(TRoutable routable, SolraLor.Address address)
        {
            _routable = routable;
            _address = address;
        }

        public TRoutable Routable => _routable;

        public SolraLor.Address Address => _address;

        public bool Equals(AddressedRoutable<TRoutable> other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The static object.Equals handles a null on either side before calling the routable's
            // own Equals; the address is compared only when the routables match.
            if (Equals(Routable, other.Routable))
            {
                return Address.Equals(other.Address);
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AddressedRoutable<TRoutable>);
        }

        public override int GetHashCode()
        {
            // Overflow from the multiply is allowed to wrap instead of throwing, and 397 spreads
            // the routable hash before it is mixed with the address hash.
            unchecked
            {
                return (Routable.GetHashCode() * 397) ^ Address.GetHashCode();
            }
        }

    }

}
