/*
 * Describes a set of path regularities with a display name, and compares two sets by name and
 * ordered regularities. The array is copied on the way in and on every read, so callers cannot
 * change the stored contents. The first element is the primary regularity.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.SwitchFollowing
{
    public class PathsSpecifier : IEquatable<PathsSpecifier>
    {
        private readonly AssignerRegularity[] _regularities;

        public PathsSpecifier(params AssignerRegularity[] regularities)
        {
            // A null argument throws here; an empty array is accepted, but PrimaryRegularity then
            // throws.
            _regularities = (AssignerRegularity[])regularities.Clone();
        }

        public AssignerRegularity[] Regularities => (AssignerRegularity[])_regularities.Clone();

        public AssignerRegularity PrimaryRegularity => _regularities[0];

        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }

        public bool Equals(PathsSpecifier other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The static string.Equals treats two null names as equal.
            if (!string.Equals(Name, other.Name))
                return false;

            // The length check is needed because Zip stops at the shorter sequence, so [A, B] and
            // [A] would otherwise compare equal; order counts, so [A, B] and [B, A] differ.
            return _regularities.Length == other.Regularities.Length && _regularities
                                   .Zip(other.Regularities, (x, y) => x == y)
                                   .All(x => x);
        }
    }
}
