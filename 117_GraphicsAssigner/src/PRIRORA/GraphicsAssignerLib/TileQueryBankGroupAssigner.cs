/*
 * Extends TileBankGroupAssigner so the bank can show a query-layer function group instead of its
 * normal one. Query, unquery, tile swap and ShowQueryOnFocusFader events update local state;
 * UpdateQueryState works out whether this tile should show the query layer and calls the base
 * AssignBank. The SetUpdateInfo override lets the base fill its update info first, then replaces
 * only the function group name under the base's m_updateInfoLock.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.GraphicsAssignerLib.Swap;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Tile Query bank group assigner. Listens to query events and alters the function group accordingly
    /// </summary>
    public class TileQueryBankGroupAssigner : TileBankGroupAssigner
    {
        private readonly int ownTileId;
        private bool showQueryLayer;
        private bool queryActive;
        private bool queryIsCompressed;
        private readonly string queryLayerFunctionGroupName;
        /// <summary>
        /// Null when the query names no tile; that case always counts as a reason to show the query
        /// layer.
        /// </summary>
        private int? queriedTileId;
        private bool showQueryOnFocusFader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controlGroupName"></param>
        /// <param name="controlGroupRegularity"></param>
        /// <param name="functionGroupName"></param>
        /// <param name="queryLayerOnTileFunctionGroupName"></param>
        /// <param name="tileBayNumber"></param>
        /// <param name="tileId"></param>
        /// <param name="testModeFunctionGroupName"></param>
        /// <param name="spillable"></param>
        /// <param name="queryEvents"></param>
        public TileQueryBankGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                          string functionGroupName, string queryLayerOnTileFunctionGroupName, int tileBayNumber, int tileId,
                                          string testModeFunctionGroupName, bool spillable,
                                          IHandlesQueryEvents queryEvents)
            : base(controlGroupName, controlGroupRegularity, functionGroupName, tileBayNumber, tileId,
                   testModeFunctionGroupName, spillable)
        {
            queryLayerFunctionGroupName = queryLayerOnTileFunctionGroupName;
            ownTileId = tileId;

            // queryEvents is required here; a null argument throws NullReferenceException at this
            // line.
            queryEvents.OnQueryEvent += OnQuery;
            queryEvents.OnUnQueryEvent += OnUnQuery;
            Singleton<SwapManager>.Instance.OnSwapEvent += OnSwap;

            var queryToFocusControl = new AutoEventAssignerControl("TileQueryBankAssigner.QueryToFocusCtrl",
                                                     AssignerRegularity.PerAutomatic, 0, 0);
            queryToFocusControl.DisplayChanged += OnShowQueryOnFocusFaderChanged;
            Assigner.TheAssigner.AssignByName(queryToFocusControl, "ShowQueryOnFocusFader", AssignerRegularity.PerConsole, 0, 0,
                                              AssignerFunctionLocation.Here);
        }

        private void OnShowQueryOnFocusFaderChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
                return;
            // Any status other than Off counts as on.
            showQueryOnFocusFader = !(args.LedStatus == LedStatus.Off);
            UpdateQueryState();
        }

        private void OnSwap()
        {
            UpdateQueryState();
        }

        private void OnQuery(OnQueryInfo info)
        {
            queryIsCompressed = info.IsCompressed;
            queriedTileId = info.QueriedTileId;
            queryActive = true;
            UpdateQueryState();
        }

        /// <summary>
        /// showQueryLayer keeps its old value, but SetUpdateInfo also checks queryActive, so the
        /// stale flag has no effect.
        /// </summary>
        private void OnUnQuery()
        {
            queryActive = false;
            AssignBank();
        }

        private void UpdateQueryState()
        {
            // Only an active, compressed query can show the query layer; every other case falls
            // back to the normal bank.
            if (!queryActive || !queryIsCompressed)
            {
                showQueryLayer = false;
                AssignBank();
                return;
            }
            int swappedTileId = Singleton<SwapManager>.Instance.GetSwappedTileId(ownTileId);
            // Compares the tile this one is swapped with against the queried tile: own tile 3
            // swapped to 5 with queried tile 5 gives false, while queried tile 4 or no queried
            // tile gives true.
            showQueryLayer = swappedTileId != queriedTileId.GetValueOrDefault() || !queriedTileId.HasValue;
            AssignBank();
        }

        protected override void SetUpdateInfo()
        {
            // The base fills the update info first, so the name written below takes precedence.
            base.SetUpdateInfo();

            // Read before taking the lock, so the lock is held only for the field writes.
            bool isTile = ConsoleHardwareConfigStore.IsSingleChannelTileConsole();
            lock (m_updateInfoLock)
            {
                // On a single-channel tile console with ShowQueryOnFocusFader off, the query-layer
                // group is used whatever the query state.
                if (isTile && !showQueryOnFocusFader)
                {
                    m_updateInfo.m_functionGroupName = queryLayerFunctionGroupName;
                }
                else if (queryActive && showQueryLayer)
                { 
                    m_updateInfo.m_functionGroupName = queryLayerFunctionGroupName;
                }
                else
                {
                    m_updateInfo.m_functionGroupName = m_nonTestModeFunctionGroupName;
                }
            }
        }
    }
}
