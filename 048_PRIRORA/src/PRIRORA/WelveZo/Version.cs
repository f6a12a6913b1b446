using System;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// A major.minor version of the protocol or of a device contract; each part is 16 bits, as in
    /// the version word on the wire. Versions order by major, then minor.
    /// </summary>
    public struct Version : IEquatable<Version>, IComparable<Version>
    {
        /// <summary>
        /// Version 0.0: stands for no version given.
        /// </summary>
        public static readonly Version None = new Version(0, 0);

        private readonly ushort m_major;
        private readonly ushort m_minor;

        public Version(ushort major, ushort minor)
        {
            m_major = major;
            m_minor = minor;
        }

        public ushort Major
        {
            get { return m_major; }
        }

        public ushort Minor
        {
            get { return m_minor; }
        }

        public int CompareTo(Version other)
        {
            return Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);
        }

        public bool Equals(Version other)
        {
            return Major == other.Major && Minor == other.Minor;
        }

        public override bool Equals(object obj)
        {
            return obj is Version && Equals((Version) obj);
        }

        public override int GetHashCode()
        {
            return (Major << 16) | Minor;
        }

        public override string ToString()
        {
            // For example "1.3".
            return String.Format("{0}.{1}", Major, Minor);
        }
    }
}
