namespace PRIRORA.NetworkTypes.ApplicationViewControllerArgs
{
    using System.Runtime.Serialization;
    using System.Text;

    using ProtoBuf;


    /// <summary>
    /// This class exists to be inherited by other data classes used for ApplicationViewControllers. All application view data will be able to have as a minimum the
    /// following information. 
    /// Application Name,
    /// Unique id
    /// An alive status
    /// </summary>
    [KnownType( typeof( ApplicationViewDisplayValueEventArgs ) )]
    [KnownType( typeof( ApplicationViewSelectValueEventArgs ) )]
    [KnownType( typeof( ApplicationViewSetupValueEventArgs ) )]
    [KnownType( typeof( ApplicationViewVisibilityValueEventArgs ) )]
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.ApplicationViewControllerArgs" )]
    [ProtoInclude( 100, typeof( ApplicationViewDisplayValueEventArgs ) )]
    [ProtoInclude( 101, typeof( ApplicationViewSelectValueEventArgs ) )]
    [ProtoInclude( 102, typeof( ApplicationViewSetupValueEventArgs ) )]
    [ProtoInclude( 103, typeof( ApplicationViewVisibilityValueEventArgs ) )]
    [ProtoContract]
    public class ApplicationViewValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Gets the ID assigned during application launch (time of launch ticks). Used to perform menu maintenance.
        /// By adding this all application views can be uniquely identified at the top level of the network comms
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public long ApplicationUniqueId { get; private set; }

        /// <summary>
        /// Gets the description to be used for the name from the enum.
        /// </summary>
        [DataMember( Order = 2 )]
        [ProtoMember( 2 )]
        public ScreenViewMenuRootItem ApplicationName { get; private set; }

        /// <summary>
        /// Gets the screen ID of this menu item (what part of the application it represents).
        /// </summary>
        [DataMember( Order = 3 )]
        [ProtoMember( 3 )]
        public ScreenID ScreenId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the Application and Screen ID currently sending is currently alive in the system.
        /// </summary>
        [DataMember( Order = 4 )]
        [ProtoMember( 4 )]
        public bool IsAlive { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewValueEventArgs" /> class.
        /// </summary>
        /// <param name="appUniqueId">
        /// The application unique id.
        /// </param>
        /// <param name="appName">
        /// The name.
        /// </param>
        /// <param name="screenId">
        /// The screen id.
        /// </param>
        /// <param name="alive">
        /// The alive.
        /// </param>
        public ApplicationViewValueEventArgs( long appUniqueId, ScreenViewMenuRootItem appName, ScreenID screenId, bool alive )
        {
            // Setters are private. Values are fixed here, or filled by the serializers after the
            // parameterless constructor, which leaves zero, the default enum value and false.
            this.ApplicationUniqueId = appUniqueId;
            this.ApplicationName = appName;
            this.ScreenId = screenId;
            this.IsAlive = alive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewValueEventArgs" /> class.
        /// </summary>
        /// <param name="appUniqueId">
        /// The application unique id.
        /// </param>
        /// <param name="appName">
        /// The name.
        /// </param>
        /// <param name="screenId">
        /// The screen id.
        /// </param>
        public ApplicationViewValueEventArgs( long appUniqueId, ScreenViewMenuRootItem appName, ScreenID screenId )
        {
            this.ApplicationUniqueId = appUniqueId;
            this.ApplicationName = appName;
            this.ScreenId = screenId;
            // This overload always reports the view as alive.
            this.IsAlive = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewValueEventArgs" /> class.
        /// </summary>
        public ApplicationViewValueEventArgs()
        {
        }

        /// <summary>
        /// Creates a string based on this instance.
        /// </summary>
        /// <returns>
        /// A string based on this classes contents
        /// </returns>
        public override string ToString()
        {
            // The base text comes first, then one line per group of fields. The result always ends
            // with a line break.
            StringBuilder sb = new StringBuilder( base.ToString() );
            sb.Append( " " );
            sb.AppendLine( $"Unique ID: {this.ApplicationUniqueId}," );
            sb.AppendLine( $"Application Name: {this.ApplicationName}, ScreenId: {this.ScreenId}," );
            sb.AppendLine( $"Alive: {this.IsAlive}" );
            return sb.ToString();
        }
    }
}
