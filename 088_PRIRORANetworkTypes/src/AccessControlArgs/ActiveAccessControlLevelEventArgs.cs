namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;


    /// <summary>
    /// Events and type wrappers of pre-existing types for use with the data wrap.
    /// This file is for events including the access control(or user) for V7 native.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.Eisl" )]
    [ProtoContract]
    public class ActiveAccessControlLevelEventArgs : ValueEventArgs
    {
        /// <inheritdoc />
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Gets or sets the FPP index.
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public int FppIndex { get; set; }

        /// <summary>
        /// Gets the ActiveAccessControlLevel.
        /// </summary>
        [DataMember( Order = 2 )]
        [ProtoMember( 2 )]
        public AccessControlLevelValues ActiveAccessControlLevel { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveAccessControlLevelEventArgs"/> class.
        /// </summary>
        /// <param name="fppIndex">
        /// The index.
        /// </param>
        /// <param name="activeLevel">
        /// The a level (reference point).
        /// </param>
        public ActiveAccessControlLevelEventArgs( int fppIndex, AccessControlLevelValues activeLevel )
        {
            // FppIndex can be changed later through its setter, but the level is set only here or
            // by the serializers.
            this.FppIndex = fppIndex;
            // The level is kept by reference, so changes to that object show through this
            // instance.
            this.ActiveAccessControlLevel = activeLevel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveAccessControlLevelEventArgs"/> class.
        /// </summary>
        public ActiveAccessControlLevelEventArgs()
        {
        }
    }
}
