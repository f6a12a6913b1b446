namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using ProtoBuf;
    
    /// <summary>
    /// This collection is for managing the access control levels. Used primarily for editing purposes.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.Eisl" )]
    [ProtoContract]
    public class AccessLevelDescriptorsEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Gets or sets AccessLevels.
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public ObservableCollection<AccessLevelDescriptor> AccessLevels { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessLevelDescriptorsEventArgs"/> class.
        /// </summary>
        /// <param name="accessLevels">
        /// The access levels.
        /// </param>
        public AccessLevelDescriptorsEventArgs( ObservableCollection<AccessLevelDescriptor> accessLevels )
        {
            // The caller's collection is kept by reference. Null is stored as given.
            this.AccessLevels = accessLevels;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessLevelDescriptorsEventArgs"/> class.
        /// </summary>
        public AccessLevelDescriptorsEventArgs()
        {
            // Gives a non-null empty collection when none is passed in.
            this.AccessLevels = new ObservableCollection<AccessLevelDescriptor>();
        }
    }
}
