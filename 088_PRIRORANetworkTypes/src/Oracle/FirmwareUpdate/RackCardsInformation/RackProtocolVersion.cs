/*
 * Immutable major and minor protocol version with value equality, where two versions are equal
 * only when both parts match; the operators delegate to Equals, and ToString prints major.minor,
 * for example 1.2.
 */
using System;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    public readonly struct RackProtocolVersion : IEquatable<RackProtocolVersion>
    {
        public int MajorVersion { get; }
        public int MinorVersion { get; }

        public RackProtocolVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        #region Equality members

        public override int GetHashCode()
        {
            // XOR of the two parts keeps equal versions hashing alike, but swapped parts collide:
            // 1.2 and 2.1 give the same hash while still comparing unequal.
            return MajorVersion.GetHashCode() ^ MinorVersion.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or any object that is not a boxed RackProtocolVersion returns false before the
            // unboxing cast.
            if (!(obj is RackProtocolVersion)) return false;
            return Equals((RackProtocolVersion)obj);
        }

        public bool Equals(RackProtocolVersion other)
        {
            if (MajorVersion != other.MajorVersion) return false;
            return MinorVersion == other.MinorVersion;
        }

        public static bool operator ==(RackProtocolVersion left, RackProtocolVersion right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RackProtocolVersion left, RackProtocolVersion right)
        {
            return !(left == right);
        }

        #endregion


        public override string ToString()
        {
            return $"{MajorVersion}.{MinorVersion}";
        }
    }
}
