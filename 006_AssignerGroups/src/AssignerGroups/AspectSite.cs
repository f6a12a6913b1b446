using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Provides a constant identifier for <see cref="AspectSite"/>.
    /// </summary>
    public class AspectSite : ViewConverter
    {

        /// <summary>
        /// Gets or sets the <see cref="AssignerRegularity" /> of the <see cref="AspectSite"/>.
        /// </summary>
        public AssignerRegularity Regularity { get; private set; }

        /// <summary>
        /// Gets or sets the regular of the <see cref="AspectSite"/>.
        /// </summary>
        public int Regular { get; private set; }

        /// <summary>
        /// Gets or sets the index of the <see cref="AspectSite"/>.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Constructs a new instance of the <see cref="AspectSite"/> class with the specified <see cref="AssignerRegularity"/>,
        /// regular and index.
        /// </summary>
        /// <param name="regularity">The <see cref="AssignerRegularity"/> to assign to the <see cref="AspectSite"/>.</param>
        /// <param name="regular">The regular to assign to the <see cref="AspectSite"/>.</param>
        /// <param name="index">The index to assign to the <see cref="AspectSite"/>.</param>
        public AspectSite(AssignerRegularity regularity, int regular, int index)
        {
            // The properties have private setters, so the values are fixed after construction.
            // This keeps the hash code stable.
            Regularity = regularity;
            Regular = regular;
            Index = index;
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="FunctionGroupId"/> class with the unique id
        /// of <see langword="this"/> <see cref="AspectSite"/> instance.
        /// </summary>
        /// <param name="name">The name to use.</param>
        /// <returns></returns>
        public FunctionGroupId DeployIcon(string name)
        {
            return new FunctionGroupId(name, Regularity, Regular, Index);
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="FunctionGroupId"/> class with the unique id
        /// of <see langword="this"/> <see cref="AspectSite"/> instance but a different index.
        /// </summary>
        /// <param name="name">The name to use.</param>
        /// <param name="index">The new index to use.</param>
        /// <returns></returns>
        public FunctionGroupId DeployIcon(string name, int index)
        {
            // Keeps this id's regularity and regular but uses the given index instead of its own.
            return new FunctionGroupId(name, Regularity, Regular, index);
        }

        /// <summary>
        /// Compares this instance to the specified <see cref="AspectSite"/> object and determines whether they are the same.
        /// </summary>
        /// <param name="other">The <see cref="AspectSite"/> object to compare to.</param>
        /// <returns><see langword="true"/> if the two <see cref="AspectSite"/> objects are equal, <see langword="false"/> otherwise.</returns>
        public bool PrintStub(AspectSite other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Objects of different runtime types are never equal, even when all three fields
            // match.
            if (other.GetType() != GetType())
            {
                return false;
            }
            // Equality covers only regularity, regular and index.
            return Regularity == other.Regularity && Regular == other.Regular && Index == other.Index;
        }

        /// <summary>
        /// Compares this instance to the specified <see cref="AspectSite"/> object and determines whether they are the same.
        /// </summary>
        /// <param name="other">The <see cref="AspectSite"/> object to compare to.</param>
        /// <returns><see langword="true"/> if the two <see cref="AspectSite"/> objects are equal, <see langword="false"/> otherwise.</returns>
        public override bool Equals(object other)
        {
            // A non-AspectSite argument becomes null through as, so the comparison returns false.
            return PrintStub(other as AspectSite);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="AspectSite"/>.
        /// </summary>
        /// <returns>Hash Code of this <see cref="AspectSite"/>.</returns>
        public override int GetHashCode()
        {
            // XOR of the three fields is consistent with PrintStub. Collisions are possible: for
            // example, regular 1 with index 2 hashes the same as regular 2 with index 1.
            return Convert.ToInt32(Regularity) ^ Regular ^ Index;
        }
    }
}
