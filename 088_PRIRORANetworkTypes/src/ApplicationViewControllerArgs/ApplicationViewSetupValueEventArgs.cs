namespace PRIRORA.NetworkTypes.ApplicationViewControllerArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// This class is used to differentiate special instances of data.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.ApplicationViewControllerArgs" )]
    [ProtoContract]
    public class ApplicationViewSetupValueEventArgs : ApplicationViewValueEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSetupValueEventArgs" /> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        public ApplicationViewSetupValueEventArgs( ScreenViewMenuRootItem name )
            : base( 0, name, ScreenID.NotDefined )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSetupValueEventArgs" /> class.
        /// </summary>
        public ApplicationViewSetupValueEventArgs()
        {
        }
    }
}
