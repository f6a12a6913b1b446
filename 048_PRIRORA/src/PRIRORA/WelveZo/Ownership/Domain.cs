using System;
using System.Text;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.WelveZo.Ownership
{
    /// <summary>
    /// Represents a memory consumption domain.
    /// </summary>
    /// <remarks>
    /// Instances of this class should be immutable.
    /// </remarks>
    [VersionOneFeature]
    public sealed class Domain : IEquatable<Domain>
    {
        /// <summary>
        /// This indicates the domain is not indexed.
        /// </summary>
        public const uint NoIndex = 0;

        /// <summary>
        /// Id of memory consumption domain.
        /// </summary>
        public readonly DomainId Id;

        /// <summary>
        /// Index associated with memory consumption domain.
        /// </summary>
        public readonly uint Index;

        /// <summary>
        /// Tier of memory this domain is attributed to.
        /// </summary>
        public readonly uint Tier;

        /// <summary>
        /// Construct an instance of the <see cref="Domain"/>
        /// </summary>
        /// <param name="id"><see cref="Id"/></param>
        /// <param name="tier"><see cref="Tier"/></param>
        public Domain(DomainId id, uint tier)
        {
            Id = id;
            // NoIndex is zero, so a zero index and an unindexed domain are the same state.
            Index = Domain.NoIndex;
            Tier = tier;
        }

        /// <summary>
        /// Construct an instance of the <see cref="Domain"/>
        /// </summary>
        /// <param name="id"><see cref="Id"/></param>
        /// <param name="index"><see cref="Index"/></param>
        /// <param name="tier"><see cref="Tier"/></param>
        public Domain(DomainId id, uint index, uint tier)
        {
            Id = id;
            Index = index;
            Tier = tier;
        }

        /// <summary>
        /// Attempts to build a <see cref="Domain"/> instance with the specified parameters
        /// </summary>
        /// <param name="id"><see cref="Id"/></param>
        /// <param name="index"><see cref="Index"/></param>
        /// <param name="tier"><see cref="Tier"/></param>
        /// <returns>The <see cref="Domain"/> instance, if successful, <c>null</c> otherwise.</returns>
        public static Domain Build(DomainId id, uint index, uint tier)
        {
            // An indexed id requires a nonzero index and an unindexed id requires zero; any
            // mismatch returns null instead of throwing.
            if (id.IsIndexed())
            {
                if (index == Domain.NoIndex)
                    return null;

                return new Domain(id, index, tier);
            }

            if (index != Domain.NoIndex)
                return null;

            return new Domain(id, tier);
        }

        /// <summary>
        /// Indicates whether this instance is indexed.
        /// </summary>
        public bool IsIndexed
        {
            // This reflects the stored index only; the public constructors do not check it against
            // the id's indexed status, unlike Build.
            get { return Index != Domain.NoIndex; }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(Domain other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // All three fields take part, so the same id and index on different tiers are distinct
            // domains.
            return Id == other.Id && Index == other.Index && Tier == other.Tier;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Domain);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 mixes Id and Index before Tier is XORed in, so swapping index and
            // tier values usually gives different hashes. The casts wrap rather than throw in the
            // default unchecked context.
            return (((int) Id*397) ^ (int) Index)*397 ^ (int) Tier;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder()
                     .Append(Id);

            // An unindexed domain omits the index, e.g. id with index 3 on tier 1 prints as the id
            // followed by ".3 tier 1".
            if (Index != Domain.NoIndex)
                sb.Append(".").Append(Index);

            sb.Append(" tier ").Append(Tier);
            return sb.ToString();
        }
    }
}
