/*
 * Immutable owner record that combines an OwnerId, an OwnerName and a numeric level, with value
 * equality over all three. The None instance is built from OwnerId.None and OwnerName.None at
 * level 0. ToString treats any owner equal to it as "None". ParameterId.Owner is typed as this
 * class.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Ownership
{
    [Annotations.VersionOneFeature]
    public sealed class Owner : IEquatable<Owner>
    {
        public const uint NoLevel = 0;
        private readonly OwnerId mId;
        private readonly OwnerName mName;
        private readonly uint mLevel;

        /// <summary>
        /// Id and name are checked by PriroraAssert; level defaults to NoLevel, which is zero.
        /// </summary>
        public Owner(OwnerId id, OwnerName name, uint level = NoLevel)
        {
            PriroraAssert.Assert(id != null);
            PriroraAssert.Assert(name != null);

            mId = id;
            mName = name;
            mLevel = level;
        }

        /// <summary>
        /// Builds None without the asserts of the public constructor.
        /// </summary>
        private Owner()
        {
            mId = OwnerId.None;
            mName = OwnerName.None;
            mLevel = 0;
        }

        public static readonly Owner None = new Owner();

        public OwnerId Id
        {
            get { return mId; }
        }

        public OwnerName Name
        {
            get { return mName; }
        }

        public uint Level
        {
            get { return mLevel; }
        }

        public bool Equals(Owner other)
        {
            // No == operator is overloaded, so this compares the reference with null.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            return
                Id.Equals(other.Id) &&
                Name.Equals(other.Name) &&
                Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Owner);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this computes ((idHash * 397) ^ nameHash) *
            // 397 and then XORs in Level.
            return ((Id.GetHashCode() * 397) ^ Name.GetHashCode()) * 397 ^ (int)Level;
        }

        public override string ToString()
        {
            // Any owner whose id, name and level equal those of None prints as "None", not only
            // the None instance itself.
            if (Equals(None))
            {
                return "None";
            }

            return $"{Id} {Name} [level {Level}]";
        }
    }
}
