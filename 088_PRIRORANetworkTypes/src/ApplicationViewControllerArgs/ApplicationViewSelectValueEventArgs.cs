namespace PRIRORA.NetworkTypes.ApplicationViewControllerArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// This describes part of a menu item and indicates it is selected.
    /// </summary>
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.ApplicationViewControllerArgs" )]
    [ProtoContract]
    public class ApplicationViewSelectValueEventArgs : ApplicationViewValueEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether the screen specified should be shown.
        /// </summary>
        /// <remarks>
        /// Will be true for all but one screen per application.
        /// </remarks>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public bool Show { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSelectValueEventArgs" /> class.
        /// </summary>
        /// <param name="appUniqueId">
        /// The application unique id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="screenId">
        /// The screen id.
        /// </param>
        /// <param name="show">
        /// Should this screen be displayed?
        /// </param>
        /// <param name="alive">
        /// The alive.
        /// </param>
        public ApplicationViewSelectValueEventArgs( long appUniqueId, ScreenViewMenuRootItem name, ScreenID screenId, bool show, bool alive )
            : base( appUniqueId, name, screenId, alive )
        {
            // Show is stored apart from alive; any mix of the two is accepted as passed.
            this.Show = show;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSelectValueEventArgs" /> class.
        /// </summary>
        /// <param name="appUniqueId">
        /// The application unique id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="screenId">
        /// The screen id.
        /// </param>
        public ApplicationViewSelectValueEventArgs( long appUniqueId, ScreenViewMenuRootItem name, ScreenID screenId )
            : base( appUniqueId, name, screenId, true )
        {
            // This overload always marks the screen as both alive and shown.
            this.Show = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSelectValueEventArgs" /> class.
        /// </summary>
        public ApplicationViewSelectValueEventArgs()
        {
        }


        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // The base text ends with a line break from AppendLine, so Show starts on a line of
            // its own.
            return base.ToString() + $" Show={this.Show}";
        }
    }
}
