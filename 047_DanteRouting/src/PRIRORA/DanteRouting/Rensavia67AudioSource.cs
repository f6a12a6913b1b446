/*
 * Identifies a RENSAVIA67 source by its SDP GUID string and slot number. Equality, both operators
 * and the hash code all use that pair, so separate instances built from the same values compare
 * equal and behave as the same dictionary key.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Text;

    /// <summary>
    /// The RENSAVIA67 audio sources
    /// </summary>
    public class Rensavia67AudioSource : IEquatable<Rensavia67AudioSource>
    {
        private readonly string sdpGuid;
        private readonly ushort slot;

        /// <summary>
        /// Initializes a new instance of the <see cref="Rensavia67AudioSource"/> class.
        /// </summary>
        /// <param name="sdpGuid">The SDP GUID</param>
        /// <param name="slot">The slot</param>
        public Rensavia67AudioSource(string sdpGuid, ushort slot)
        {
            this.sdpGuid = sdpGuid;
            this.slot = slot;
        }

        /// <summary>
        /// Gets the SDP GUID-based name
        /// </summary>
        public string SdpGuid => this.sdpGuid;

        /// <summary>
        /// Gets the slot
        /// </summary>
        public ushort Slot => this.slot;

        /// <inheritdoc />
        public bool Equals(Rensavia67AudioSource? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String == is an ordinal, case-sensitive comparison, so GUID strings that differ only
            // in letter case are different sources.
            return this.SdpGuid == other.SdpGuid && this.Slot == other.Slot;
        }

        /// <inheritdoc />
        public static bool operator ==(Rensavia67AudioSource? left, Rensavia67AudioSource? right)
        {
            // Two nulls compare equal, and null against an instance is false. Otherwise the check
            // goes through the typed Equals.
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        /// <inheritdoc />
        public static bool operator !=(Rensavia67AudioSource? left, Rensavia67AudioSource? right) => !(left == right);

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // An object of another type becomes null through as, so the result is false.
            return this.Equals(obj as Rensavia67AudioSource);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap around instead of throwing. A ushort hashes to
                // its own value, so slot 3 gives (guidHash * 397) ^ 3.
                return (this.SdpGuid.GetHashCode() * 397) ^ this.Slot.GetHashCode();
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Formats the value as bracketed fields, for example GUID "abc" and slot 2 give
            // "[abc][2]".
            return new StringBuilder("[")
                .Append(this.SdpGuid)
                .Append("][")
                .Append(this.Slot)
                .Append("]")
                .ToString();
        }
    }
}
