/*
 * Extends a control identifier with a location, defaulting to Local, so that identifiers whose
 * base parts are equal but whose locations differ compare unequal; the location also feeds into
 * the hash.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class NetworkControlId : ControlId
    {
        /// <summary>
        /// Holds the location fixed at construction, which Location exposes.
        /// </summary>
        private readonly AssignerControlLocation wrapperLength;

        public NetworkControlId(string name, AssignerRegularity regularity, int regular, int index,
            AssignerControlLocation location = AssignerControlLocation.Local) : base(name, regularity, regular, index)
        {
            wrapperLength = location;
        }

        public NetworkControlId(ControlId controlId,
            AssignerControlLocation location = AssignerControlLocation.Local) : base(controlId)
        {
            wrapperLength = location;
        }

        public AssignerControlLocation Location => wrapperLength;

        public override string ToString()
        {
            return base.ToString() + " " + Location;
        }
        

        public bool Equals(NetworkControlId other)
        {
            if ((object) other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Demands the exact same runtime type, so a subclass instance never equals this one
            // even with matching fields; then the base comparison, then the location.
            return other.GetType() == GetType() && base.Equals(other) && wrapperLength == other.Location;
        }

        public override bool Equals(object other)
        {
            // Arguments that are not NetworkControlId become null through as, so they return
            // false.
            return Equals(other as NetworkControlId);
        }
        
        public override int GetHashCode()
        {
            // XOR folds the location into the base hash, so equal objects, sharing base fields and
            // location, get equal hashes.
            return base.GetHashCode() ^ Location.GetHashCode();
        }
    }
}
