/*
 * Holds one card's slot index, name and port configurations for data-contract serialization, and
 * gives it value equality over all three. The port array is stored as passed, but the public
 * property hands out a fresh array built from the clones that UtilsLib's DeepClones yields. Equals
 * compares the index, then the name by ordinal comparison, then the ports pairwise in order.
 * GetHashCode XORs the name, index and port hashes.
 */
namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Container class for a HC card configuration and its port configurations
    /// </summary>
    [DataContract]
    public class CardConfiguration : IEquatable<CardConfiguration> {

        /// <summary>
        /// The full slot address, 1-based
        /// </summary>
        [DataMember(Name = "Index")]
        private int m_index;

        [DataMember(Name = "Name")]
        private readonly string m_name;

        [DataMember(Name = "Ports")]
        private readonly PortConfiguration[] m_portConfigurations;

        /// <summary>
        /// Nothing is copied and nothing is null-checked: the caller's array is kept by reference,
        /// and Equals, GetHashCode and PortConfigurations all dereference the name and the ports.
        /// </summary>
        public CardConfiguration(int index, string name, PortConfiguration[] portConfigurations) {
            m_index = index;
            m_portConfigurations = portConfigurations;
            m_name = name;
        }

        /// <summary>
        /// The full slot address, 1-based
        /// </summary>
        public int Index {
            get { return m_index; }
        }

        /// <summary>
        /// The name supplied with this card's configuration entry
        /// </summary>
        public string Name {
            get { return m_name; }
        }

        /// <summary>
        /// Array of port configurations for this card
        /// </summary>
        public PortConfiguration[] PortConfigurations {
            // Every read builds a new array, so Equals and GetHashCode allocate each time they
            // read this property.
            get { return m_portConfigurations.DeepClones().ToArray(); }
        }

        public bool Equals(CardConfiguration other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Ordinal comparison is case-sensitive, so cards named "Card" and "card" are unequal.
            if (!Index.Equals(other.Index) || !Name.Equals(other.Name, StringComparison.Ordinal)) {
                return false;
            }

            var otherPortConfigurations = other.PortConfigurations;
            // The length check comes first because Zip stops at the shorter sequence; without it,
            // a card with ports [a] would equal one with ports [a, b].
            if (!m_portConfigurations.Length.Equals(otherPortConfigurations.Length) ||
                m_portConfigurations.Zip(otherPortConfigurations, (myPort, otherPort) => new { myPort, otherPort }).Any(pair => !pair.myPort.Equals(pair.otherPort))) {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) {
            var other = obj as CardConfiguration;
            if (other == null) {
                return false;
            }

            return Equals(other);
        }

        // ReSharper disable once NonReadonlyMemberInGetHashCode
        public override int GetHashCode() {
            // XOR ignores order, so the same ports in a different order hash alike even though
            // Equals calls the cards different. Two equal ports cancel out, so ports [a, a] hash
            // like an empty port list.
            var hashCode = Name.GetHashCode() ^ Index.GetHashCode();
            foreach (var pc in PortConfigurations) {
                hashCode ^= pc.GetHashCode();
            }
            return hashCode;
        }
    }
}
