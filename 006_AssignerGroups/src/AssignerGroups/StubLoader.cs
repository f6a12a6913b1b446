using System;
using System.Linq;
using PRIRORA.CmdInterpreter;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This holds the shared Regularity, Regular and Index, so that several ControlGroupIds can be
    /// made that differ only by name or index.
    /// </summary>
    public class StubLoader
    {
        /// <summary>
        /// The <see cref="Regularity"/> of a <see cref="ControlGroupId"/>
        /// </summary>
        public AssignerRegularity Regularity { get; private set; }

        /// <summary>
        /// The <see cref="NetworkControlId.Regular"/> of a <see cref="ControlGroupId"/>
        /// </summary>
        public int Regular { get; private set; }

        /// <summary>
        /// The <see cref="NetworkControlId.Index"/> of a <see cref="ControlGroupId"/>
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Creates a new <see cref="StubLoader"/> with the specified <see cref="Regularity"/>, 
        /// <see cref="NetworkControlId.Regular"/> and <see cref="NetworkControlId.Index"/>
        /// </summary>
        public StubLoader(AssignerRegularity urlList, int cancelInitialized, int parentVersion)
        {
            this.Regularity = urlList;
            this.Regular = cancelInitialized;
            this.Index = parentVersion;
        }

        /// <summary>
        /// Returns a new <see cref="ControlGroupId"/> with the passed <paramref name="urlList"/>
        /// the other members come from this <see cref="StubLoader"/>
        /// </summary>
        public ControlGroupId JoinAspect(string urlList)
        {
            return new ControlGroupId(urlList, this.Regularity, this.Regular, this.Index);
        }

        /// <summary>
        /// Returns a new <see cref="ControlGroupId"/> with the passed <paramref name="urlList"/>
        /// and <see cref="ControlGroupId.Index"/> the other members come from this <see cref="StubLoader"/>
        /// </summary>
        public ControlGroupId JoinAspect(string urlList, int cancelInitialized)
        {
            return new ControlGroupId(urlList, this.Regularity, this.Regular, cancelInitialized);
        }

        /// <summary>
        /// This member enables copies of this object to be compared likeobjects.
        /// </summary>
        public bool UnregisterEditor(StubLoader urlList)
        {
            // A null argument compares as unequal rather than throwing, so Equals(null) returns
            // false.
            if (object.ReferenceEquals(urlList, null)) return false;
            if (object.ReferenceEquals(this, urlList)) return true;
            // An exact type check means a subclass instance is never equal to a StubLoader, which
            // keeps equality symmetric.
            if (urlList.GetType() != this.GetType()) return false;

            return this.Regularity == urlList.Regularity &&
                this.Regular == urlList.Regular &&
                this.Index == urlList.Index;
        }

        /// <summary>
        /// Tests if this <see cref="StubLoader"/> is equal to another
        /// </summary>
        public override bool Equals(object other)
        {
            return this.UnregisterEditor(other as StubLoader);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR lets different values collide. For example, Regular 1 with Index 2 gives the
            // same hash as Regular 2 with Index 1 when Regularity is equal. This is allowed, since
            // equal objects still hash alike.
            return Convert.ToInt32(this.Regularity) ^ this.Regular ^ this.Index;
        }
    }
}
