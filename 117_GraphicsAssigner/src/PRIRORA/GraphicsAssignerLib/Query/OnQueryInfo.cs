/*
 * Immutable description of one query request: the queried tile and bay regular (either may be
 * null), the queried path, the query and show modes, and whether it is an update or came from the
 * master tile. All values are set once in the constructor. The Is* properties are shortcuts that
 * each compare QueryMode or ShowMode against one enum value.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Query
{
    public class OnQueryInfo
    {
        private readonly int? _tileId;
        private readonly int? _bayRegular;
        private readonly QueryMode _queryMode;
        private readonly ShowMode _showMode;
        private readonly bool _isQueryUpdate;
        private readonly bool _isQueryFromMasterTile;
        private readonly RegularAndRegularity _queriedPath;


        public OnQueryInfo(int? queriedTileId, int? queriedBayRegular, bool isQueryUpdate, QueryMode queryMode, ShowMode showMode, RegularAndRegularity queriedPath, bool isQueryFromMasterTile)
        {
            _tileId = queriedTileId;
            _bayRegular = queriedBayRegular;
            _queryMode = queryMode;
            _showMode = showMode;
            _isQueryUpdate = isQueryUpdate;
            _queriedPath = queriedPath;
            _isQueryFromMasterTile = isQueryFromMasterTile;
        }

        public int? QueriedTileId { get { return _tileId; } }
        public int? QueriedBayRegular { get { return _bayRegular; } }
        public QueryMode QueryMode { get { return _queryMode; } }
        public ShowMode ShowMode { get { return _showMode; } }
        public bool IsQueryUpdate { get { return _isQueryUpdate; } }
        public bool IsQueryFromMasterTile { get { return _isQueryFromMasterTile; } }
        public RegularAndRegularity QueriedPath { get { return _queriedPath; } }
        /// <summary>
        /// At most one of IsCompressed and IsExpanded can be true. Likewise at most one of
        /// IsRoutes, IsQuickControls and IsFader can be true, since each compares the same property
        /// to a different value.
        /// </summary>
        public bool IsCompressed { get { return QueryMode == QueryMode.Compressed; } }
        public bool IsExpanded { get { return QueryMode == QueryMode.Expanded; } }
        public bool IsRoutes { get { return ShowMode == ShowMode.Routes; } }
        public bool IsQuickControls { get { return ShowMode == ShowMode.QuickControls; } }
        public bool IsFader { get { return ShowMode == ShowMode.Faders; } }
    }
}
