/*
 * Holds the settings of one tile query: tile id, update flag, query mode and show mode. Private
 * setters fix them at construction, and the boolean properties below each test one mode against
 * one value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class DirectoryDictionary
    {
        int queriedTileId; QueryMode queryMode; ShowMode showMode; bool isQueryUpdate;

        public int QueriedTileId { get { return queriedTileId; } private set { queriedTileId = value; } }
        public QueryMode QueryMode { get { return queryMode; } private set { queryMode = value; } }
        public ShowMode ShowMode { get { return showMode; } private set { showMode = value; } }
        public bool IsQueryUpdate { get { return isQueryUpdate; } private set { isQueryUpdate = value; } }

        /// <summary>
        /// The update flag comes second here but last among the properties, so callers must pass
        /// arguments in this order.
        /// </summary>
        public DirectoryDictionary(int queriedTileId, bool isQueryUpdate, QueryMode queryMode, ShowMode showMode)
        {
            this.QueriedTileId = queriedTileId;
            this.QueryMode = queryMode;
            this.ShowMode = showMode;
            this.IsQueryUpdate = isQueryUpdate;
        }

        /// <summary>
        /// Recomputed on every read from the stored mode, with no cached value.
        /// </summary>
        public bool PrintStub { get { return QueryMode == QueryMode.Path; } }
        public bool DisconnectAspect { get { return QueryMode == QueryMode.FileName; } }
        public bool QuoteReference { get { return ShowMode == ShowMode.Regular; } }
        public bool UncheckMethod { get { return ShowMode == ShowMode.String; } }
        public bool GenerateDockingPane { get { return ShowMode == ShowMode.File; } }
    }
}
