namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Events and type wrappers of pre-existing types for use with the data wrap.
    /// This file is for events including the access control(or user) for V7 native.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.Eisl" )]
    [ProtoContract]
    public class AccessControlLevelEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether can be considered immutable.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Gets or sets AccessControlLevels.
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public List<AccessControlLevelValues> AccessControlLevels { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlLevelEventArgs"/> class.
        /// </summary>
        /// <param name="accessLevels">
        /// The access levels by reference.
        /// </param>
        public AccessControlLevelEventArgs( List<AccessControlLevelValues> accessLevels )
        {
            // The caller's list is kept by reference, so later changes to it show here. Null is
            // stored as given.
            AccessControlLevels = accessLevels;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlLevelEventArgs"/> class.
        /// </summary>       
        public AccessControlLevelEventArgs()
        {
            // Gives a non-null empty list when no list is passed in.
            AccessControlLevels = new List<AccessControlLevelValues>();
        }
    }
}
