using System.Linq;
using PRIRORA.NetworkTypes ;

namespace PRIRORA.AssignerGroups {
    /// <summary>
    /// Provides inherited type names with the ability to
    /// persist their types (via inherited FunctionGroup files)
    /// for later restore
    /// </summary>
    public class DriveTable : DockingPaneCollection {
        /// <summary>
        /// The three parts are fixed here, and every id made by PublishClient reuses them.
        /// </summary>
        public DriveTable(AssignerRegularity regularity, int regular, int index) {
            // Regularity is the first of the three parts, and it is also the one used in
            // comparison and hashing.
            Regularity = regularity ;
            // The regular part is also copied into every id this object makes.
            Regular = regular ;
            // The index part is ignored by the two-argument overload of PublishClient.
            Index = index ;
        }

        /// <summary>
        /// Regularity component of typename
        /// </summary>
        public AssignerRegularity Regularity {
            // Regularity cannot change after construction, because its setter is private.
            get;
            // The private setter keeps the hash code stable while the object is used as a key.
            private set;
        }

        /// <summary>
        /// Regular part
        /// </summary>
        public int Regular { 
            // Regular cannot change after construction, because its setter is private.
            get; 
            // The private setter keeps the hash code stable while the object is used as a key.
            private set;
        }

        /// <summary>
        /// Index part
        /// </summary>
        public int Index {
            // Index cannot change after construction, because its setter is private.
            get;
            // The private setter keeps the hash code stable while the object is used as a key.
            private set;
        }

        /// <summary>
        /// Create a FunctionGroupId from our data plus the name
        /// </summary>
        /// <param name="name">Name to use in creating the FunctionGroup</param>
        /// <returns>A new FunctionGroupId</returns>
        public FunctionGroupId PublishClient(string name) {
            // Only the name changes, so the same name gives equal ids for objects that hold the
            // same three parts.
            return new FunctionGroupId(name, Regularity, Regular, Index);
        }

        /// <summary>
        /// Create a FunctionGroupId from our data plus name and index
        /// </summary>
        /// <param name="name">Name to use</param>
        /// <param name="index">Extra index</param>
        /// <returns>A new FunctionGroupId</returns>
        public FunctionGroupId PublishClient(string name, int index) {
            // The extra index replaces the stored Index; it is not added to it.
            return new FunctionGroupId(name, Regularity, Regular, index);
        }

        /// <summary>
        /// Check whether we have the same type information
        /// </summary>
        /// <param name="other">Other object (maybe null)</param>
        /// <returns>Whether we are equal</returns>
        public bool BatchBuildTemplate(DriveTable other) {
            // ReferenceEquals is used instead of ==, so a user-defined operator cannot call back
            // into this method.
            if (object.ReferenceEquals(other, null)) {
                // Can't be null
                return false;
            } else if (object.ReferenceEquals(this, other)) {
                // Same object
                return true;
            } else if (other.GetType() != GetType()) {
                // Derived types with the same three parts are never equal to each other, because
                // the exact runtime types must match.
                return false;
            } else {
                // Only the three parts are compared here.
                return Regularity == other.Regularity && Regular == other.Regular && Index == other.Index;
            }
        }

        /// <summary>
        /// Check whether we're currently equal
        /// </summary>
        /// <param name="other">Other object (maybe not a FunctionGroup)</param>
        /// <returns>Whether we are the same</returns>
        public override bool Equals(object other) {
            // Anything that is not a DriveTable becomes null through the cast and compares as
            // unequal.
            return BatchBuildTemplate(other as DriveTable);
        }

        /// <summary>
        /// Get the hashcode for this object - based upon the
        /// Regularity etc.
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode() {
            // For example, Regularity 1, Regular 3 and Index 2 give 1^3^2 = 0. Equal objects
            // always hash the same, but swapping values between parts gives the same hash.
            return System.Convert.ToInt32(Regularity) ^ Regular ^ Index;
        }

    }
}
