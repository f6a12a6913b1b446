using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// One rehearsal path: a regularity, a regular of it and the assigner function location the path
    /// is shown at. Unlike NetworkTypes' read-only PathId its parts are set one by one; callers test it
    /// against null, so it is a class, and two paths are equal when all three parts are. No file of the
    /// first commit holds this class; it is written from its callers.
    /// </summary>
    public sealed class PathId : IEquatable<PathId>
    {
        public AssignerRegularity Regularity { get; set; }
        public int Regular { get; set; }
        public AssignerFunctionLocation Location { get; set; }

        public bool Equals(PathId other)
        {
            return other != null && Regularity == other.Regularity && Regular == other.Regular && Location == other.Location;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PathId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Regularity.GetHashCode() * 397) ^ Regular) * 397 ^ Location.GetHashCode();
            }
        }

        public override string ToString()
        {
            return Regularity + " " + Regular;
        }
    }
}
