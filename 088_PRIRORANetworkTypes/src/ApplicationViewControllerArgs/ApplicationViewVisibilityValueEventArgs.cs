namespace PRIRORA.NetworkTypes.ApplicationViewControllerArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// This class indicates if there is any reason to show the menu has something useful in it.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.ApplicationViewControllerArgs" )]
    [ProtoContract]
    public class ApplicationViewVisibilityValueEventArgs : ApplicationViewValueEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether an to indicate a visibility of this menu bar.
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewVisibilityValueEventArgs" /> class.
        /// </summary>
        /// <param name="appUniqueId">
        /// The application unique id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="visible">
        /// Should this be visible?
        /// </param>
        /// <param name="screenId">
        /// The screen ID.
        /// </param>
        public ApplicationViewVisibilityValueEventArgs( long appUniqueId, ScreenViewMenuRootItem name, bool visible, ScreenID screenId )
            : base( appUniqueId, name, screenId )
        {
            // The base constructor called here always sets IsAlive to true, whatever the
            // visibility.
            this.IsVisible = visible;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewVisibilityValueEventArgs" /> class.
        /// </summary>
        public ApplicationViewVisibilityValueEventArgs()
        {
        }
    }
}
