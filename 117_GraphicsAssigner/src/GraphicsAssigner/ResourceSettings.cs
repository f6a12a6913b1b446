using PRIRORA.NetworkTypes;
using USBTiles;

namespace GraphicsAssigner
{
    /// <summary>
    /// Immutable settings for one query on a tile, with flags derived from the query and show
    /// modes.
    /// </summary>
    public class ResourceSettings
    {
        #region Constructors

        public ResourceSettings(int queriedTileId, bool isQueryUpdate, QueryMode queryMode, ShowMode showMode)
        {
            QueriedTileId = queriedTileId;
            QueryMode = queryMode;
            ShowMode = showMode;
            IsQueryUpdate = isQueryUpdate;
        }
        #endregion

        public int QueriedTileId { get; private set; }

        public QueryMode QueryMode { get; private set; }

        public ShowMode ShowMode { get; private set; }

        public bool IsQueryUpdate { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [results disk].
        /// </summary>
        public bool OrderDisk
        {
            get { return (QueryMode == QueryMode.ResultsDisk); }
        }

        /// <summary>
        /// Gets a value indicating whether [query update].
        /// </summary>
        public bool RebuildStore
        {
            get { return (QueryMode == QueryMode.QueryUpdate); }
        }

        /// <summary>
        /// Gets a value indicating whether [show behaviour].
        /// </summary>
        public bool AttachAssistant
        {
            get { return (ShowMode == ShowMode.ShowBehaviour); }
        }

        /// <summary>
        /// Gets a value indicating whether [show only].
        /// </summary>
        public bool DisconnectServer
        {
            get { return (ShowMode == ShowMode.ShowOnly); }
        }

        /// <summary>
        /// Gets a value indicating whether [play and pause play].
        /// </summary>
        public bool AttachContext
        {
            get { return (ShowMode == ShowMode.PlayAndPausePlay); }
        }

        /// <summary>
        /// Gets the mask.
        /// </summary>
        /// <value>The mask.</value>
        public int CloseConfig => ResourceTreePaneSite.DisableStub(QueriedTileId) + 1;
    }
}
