using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Class for identifying the different control groups
    /// </summary>
    public class ControlGroupSpecifier
    {
        public ControlGroupSpecifier(AssignerRegularity regularity, int regular, int index)
        {
            Regularity = regularity;
            Regular = regular;
            Index = index;
        }

        public AssignerRegularity Regularity { get; private set; }

        public int Regular { get; private set; }

        public int Index { get; private set; }

        public ControlGroupId ToControlGroupId(string instanceName)
        {
            return new ControlGroupId(instanceName, Regularity, Regular, Index);
        }

        public ControlGroupId ToControlGroupId(string instanceName, int index)
        {
            // The regularity and regular values come from the factory, and only the index is
            // supplied per call.
            return new ControlGroupId(instanceName, Regularity, Regular, index);
        }

        public bool Equals(ControlGroupSpecifier other)
        {
            // If parameter is null return false:
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return Regularity == other.Regularity
                && Regular == other.Regular
                && Index == other.Index;
        }

        public override bool Equals(object other)
        {
            return Equals(other as ControlGroupSpecifier);
        }

        public override int GetHashCode()
        {
            // XOR of the three fields, so fields that are equal cancel out; for example Regular 3
            // and Index 3 add nothing to the hash. Equal objects always give equal hashes.
            return Convert.ToInt32((Enum)Regularity) ^ Regular ^ Index;
        }
    }
}
