namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MidiLib;


    /// <summary>
    /// Holds the MIDI sources and destinations that can be routed.
    /// </summary>
    public class SelectionHelper : StoreSitePaneSite<TextFileEventArgs, ComponentConverter>
    {
        #region Private fields
        /// <summary>
        /// Sources that routes read from; ControlOptions looks up the scope address here.
        /// </summary>
        private readonly DriveCollectionPaneSite<TextFileEventArgs> rebuildStore =
            new DriveCollectionPaneSite<TextFileEventArgs>();
        /// <summary>
        /// Destinations that routes feed into; ControlOptions looks up the destination address
        /// here.
        /// </summary>
        private readonly DriveCollectionPaneSite<ComponentConverter> attachAssistant =
            new DriveCollectionPaneSite<ComponentConverter>();
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new instance of the <see cref="SelectionHelper"/> class.
        /// </summary>
        public SelectionHelper()
            : base(Signals.RoutingPortDownloaded)
        {
        }
        #endregion

        #region StoreSitePaneSite overrides
        /// <summary>
        /// Returns all MIDI sources that can be routed.
        /// </summary>
        /// <value>A collection of <see cref="TextFileEventArgs"/>'s.</value>
        public override DriveCollectionPaneSite<TextFileEventArgs> RebuildStore
        {
            get
            {
                // Always the same instance; entries are added and removed through the collection
                // itself.
                return this.rebuildStore;
            }
        }


        /// <summary>
        /// Returns all MIDI destinations that can be routed to.
        /// </summary>
        /// <returns>A collection of <see cref="ComponentConverter"/>s.</returns>
        public override DriveCollectionPaneSite<ComponentConverter> AttachAssistant
        {
            get
            {
                // Always the same instance as the one created with the field.
                return this.attachAssistant;
            }
        }
        #endregion
    }
}
