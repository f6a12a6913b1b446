namespace PRIRORA.FrontPanel.Shared.Query
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using AssignerLib;
    using GenericFunctionLib;
    using GraphicsAssignerLib;
    using GraphicsAssignerLib.Query;
    using GraphicsAssignerLib.Swap;
    using PRIRORA.FrontPanel.Shared;
    using PRIRORA.FrontPanel.Shared.Functions;
    using NetworkTypes;
    using Severity;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
    using PRIRORA.UIConfig;
    using Utils;
    using UtilsLib;
    using GraphicsAssignerLib.SelectSwitchManager;

/// <summary>
/// Singleton that owns the single active path query: it looks up registered query and hold
/// functions by path, tracks which tile the query came from, and turns query results into LEDs or
/// layers.
/// </summary>
public class QueryManager : Singleton<QueryManager>, IHandlesQueryEvents, IUsesQueryFunctions
{
    /// <summary>
    ///     Used for tracing.
    /// </summary>
    private static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource("QueryManager");
    /// <summary>
    /// One LED state function per bay regular. A value other than Off marks a bay as showing query
    /// results, and AreQueryButtonsDisabledOnTile reads that last displayed value.
    /// </summary>
    public Dictionary<int, ReadonlyLedAssignerFunction> m_bayQueryState = new Dictionary<int, ReadonlyLedAssignerFunction>();
  
    /// <summary>
    ///     Manages propagation of query commands.
    /// </summary>
    private readonly QueryBlock propagatorBlock;

    /// <summary>
    ///     Holds the currently queried path.
    /// </summary>
    private readonly QueriedPathRegularRegularityFunction currentFunction;

    /// <summary>
    ///     Indicates the Tile that the query is dispatched from.
    /// </summary>
    private int? currentTileId;

    /// <summary>
    ///     The query mode of the current query.
    /// </summary>
    private QueryMode currentQueryMode;

    /// <summary>
    ///     Set while a compressed query is being started.
    /// </summary>
    private volatile bool queryInProgress;

    /// <summary>
    ///     Sets the show mode of all paths.
    /// </summary>
    private readonly QueryModeSetup showFunctionModesConfig;

    /// <summary>
    ///     The last query result received.
    /// </summary>
    private QueryResult cachedPathUpdateResult;

    /// <summary>
    ///     Whether range selection was enabled for the current query.
    /// </summary>
    private bool currentEnableRangeSelection;

    private readonly AutoEventAssignerControl m_queryAssignedLabel;
    private readonly global::FrontPanel.Shared.QueriedPathLabelFunction m_queryLabel;

    //Function of the query state
    private readonly ReadonlyLedAssignerFunction m_queryState;
    private readonly ReadonlyLedAssignerFunction m_queryAssignState;

    private readonly EventTriggerSwitchAssignerFunction m_unqueryFunction;
    private readonly EventAssignerControl m_queryPathInUse;
    private readonly EventAssignerControl m_refocusFilterRecalled;
    private bool refocusEnabled;

    /// <summary>
    ///     Reference to the show mode state function.
    /// </summary>
    private readonly QueryShowModeStateFunction m_queryUnqueryVisibility;

    private readonly EventAssignerControl m_snapshotInProgress;
    /// <summary>
    /// While true, UncheckNode holds results back and sets pendingUpdate. The cached result is
    /// replayed once the snapshot state drops to false.
    /// </summary>
    private bool snapshotInProgress;
    private bool pendingUpdate;

    /// <summary>
    ///     Event for a query.
    /// </summary>
    public event OnQuery OnQueryEvent;

    /// <summary>
    ///     Event for a query result.
    /// </summary>
    public event OnQueryResult OnQueryResultEvent;

    /// <summary>
    ///     Event for an unquery.
    /// </summary>
    public event OnUnQuery OnUnQueryEvent;

    /// <summary>
    ///     Map of query mode by regularity.
    /// </summary>
    private readonly Dictionary<AssignerRegularity, QueryMode> queryFunctionModes = new Dictionary<AssignerRegularity, QueryMode>();
 
    /// <summary>
    ///     Map of show mode by regularity.
    /// </summary>
    private readonly Dictionary<AssignerRegularity, ShowMode> showFunctionModes = new Dictionary<AssignerRegularity, ShowMode>();

    /// <summary>
    ///     Map of registered query functions.
    /// </summary>
    private readonly Dictionary<RegularAndRegularity, DisableableAssignerFunction> queryFunctions = new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();

    /// <summary>
    ///     Map of registered query hold functions.
    /// </summary>
    private readonly Dictionary<RegularAndRegularity, DisableableAssignerFunction> queryHoldFunctions = new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();

    /// <summary>
    ///     Initializes a new instance of the <see cref="QueryManager" /> class.
    /// </summary>
    public QueryManager()
    {
        // The field initialisers already create these maps, so these lines swap them for new empty
        // ones.
        this.queryFunctionModes = new Dictionary<AssignerRegularity, QueryMode>();
        this.showFunctionModes = new Dictionary<AssignerRegularity, ShowMode>();

        showFunctionModesConfig = new QueryModeSetup();

        this.m_queryUnqueryVisibility = new QueryShowModeStateFunction("QueryManager.Query.CurrentShowMode", AssignerRegularity.NotSet, 0, 0);
        new ClearQueryAssignerFunction("QueryManager.ClearQuery", AssignerRegularity.NotSet, 0, 0);
        this.m_queryState = new ReadonlyLedAssignerFunction("QueryManager.QueryState", AssignerRegularity.NotSet, 0, 0);
        this.m_queryAssignState = new ReadonlyLedAssignerFunction("QueryManager.QueryAssignState", AssignerRegularity.NotSet, 0, 0);
        // Every bay regular gets an entry here, so later indexing by a bay regular found from a
        // channel tile expects that regular to be one of these.
        foreach (var bayReg in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
            this.m_bayQueryState[bayReg] = new ReadonlyLedAssignerFunction("QueryManager.QueryState.Bay", AssignerRegularity.PerBay, bayReg, 0);

        this.m_unqueryFunction = new EventTriggerSwitchAssignerFunction("QueryManager.Unquery", AssignerRegularity.NotSet, 0, 0, new[] { "Unquery" }, Unquery, null, null, LedStatus.Off);

        this.m_queryAssignedLabel = new AutoEventAssignerControl("QueryManager.QueriedPathLabel", AssignerRegularity.NotSet, 0, 0);
        this.m_queryAssignedLabel.DisplayChanged += OnQueriedPathLabelChanged;
        this.m_queryPathInUse = new EventAssignerControl("PathLockPathInUseControl", AssignerRegularity.NotSet, 0, 0);
        this.m_queryPathInUse.DisplayChanged += OnPathInUseChanged;
        this.m_refocusFilterRecalled = new EventAssignerControl("QueryManager.FocusFaderQueryModeCtrl", AssignerRegularity.NotSet, 0, 0);
        this.m_refocusFilterRecalled.DisplayChanged += OnFocusFaderQueryModeChanged;
        // The focus-fader setting reaches this manager only through this assignment.
        // refocusEnabled stays false until the control reports a value.
        Assigner.TheAssigner.AssignByName(this.m_refocusFilterRecalled, "ShowQueryOnFocusFader", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);
        this.m_snapshotInProgress = new EventAssignerControl("SnapshotStatusCtrl", AssignerRegularity.NotSet, 0, 0);
        this.m_snapshotInProgress.DisplayChanged += OnSnapshotStateChanged;
        // Snapshot recall state is tracked locally so that query updates can be held back during a
        // recall.
        Assigner.TheAssigner.AssignByName(this.m_snapshotInProgress, "SnapshotRecallState", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);

        this.currentFunction = new QueriedPathRegularRegularityFunction("QueryManager.QueriedPathFunc", AssignerRegularity.NotSet, 0, 0);
        this.m_queryLabel = new global::FrontPanel.Shared.QueriedPathLabelFunction("QueryManager.QueriedPathLabelFunc", AssignerRegularity.NotSet, 0, 0, "");

        this.propagatorBlock = new QueryBlock();
       
        // Registration comes last so the select switch manager only sees a fully built instance.
        TileSelectSwitchManager.Instance.RegisterQueryManager(this);
    }

    /// <summary>
    /// Called when a query changes.
    /// </summary>
    public delegate void QueryChanged(AssignerRegularity regularity, int regular, int tileId, QueryResult queryData);

    /// <summary>
    /// Sets the query.
    /// </summary>
    /// <param name="regularity">The regularity.</param>
    /// <param name="mode">The mode.</param>
    public void SetQueryMode(AssignerRegularity regularity, QueryMode mode)
    {
        this.queryFunctionModes[regularity] = mode;
    }

    /// <summary>
    /// Sets the query show mode.
    /// </summary>
    /// <param name="regularity">The regularity.</param>
    /// <param name="mode">The mode.</param>
    public void SetShowMode(AssignerRegularity regularity, ShowMode mode)
    {
        this.showFunctionModes[regularity] = mode;
    }

    /// <summary>
    /// Gets query mode for the regularity
    /// </summary>
    /// <param name="regularity">The regularity.</param>
    /// <returns>A <see cref="QueryMode"/></returns>
    private QueryMode GetQueryMode(AssignerRegularity regularity)
    {
        // A regularity with no configured mode falls back to Compressed, which renders results as
        // query layers rather than LEDs.
        return this.queryFunctionModes.TryGetValueOrDefault(regularity, QueryMode.Compressed);
    }

    internal ShowMode GetShowMode(AssignerRegularity regularity)
    {
        // A regularity with no configured show mode defaults to Off.
        return this.showFunctionModes.TryGetValueOrDefault(regularity, ShowMode.Routes);
    }

    /// <summary>
    /// Tries to find a query function, can be null
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>A <see cref="QueryFunction"/></returns>
    private QueryFunction GetQueryFunction(RegularAndRegularity path)
    {
        // The cast gives null both when the path is unregistered and when the stored function is
        // not a QueryFunction. No path (a clear replayed after Unquery) gives null too.
        return path != null ? this.queryFunctions.TryGetValueOrDefault(path, null) as QueryFunction : null;
    }

    /// <summary>
    /// Tries to find a query hold function, can be null
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>A <see cref="QueryHoldFunction"/></returns>
    private QueryHoldFunction GetQueryHoldFunction(RegularAndRegularity path)
    {
        return this.queryHoldFunctions.TryGetValueOrDefault(path, null) as QueryHoldFunction;
    }

    /// <summary>
    /// Event handler for snapshot state changing.
    /// </summary>
    /// <param name="sender">The control generating this event, ignored.</param>
    /// <param name="e">The parameters passed along with this event.</param>
    private void OnSnapshotStateChanged(object sender, ValueEventArgs e)
    {
        BoolValueEventArgs args = e as BoolValueEventArgs;
        if (args == null)
        {
            severityTraceSource.TraceEvent(TraceEventType.Warning, 0, "SnapshotStateChanged expected bool args. Received ");
            return;
        }

        this.snapshotInProgress = args.BoolValue;
        severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Snapshot firing = {0}", this.snapshotInProgress));

        // Replays only when the recall has ended and an update was actually deferred. A null
        // cached result is replayed as well, so a deferred clear still takes effect.
        if (!this.snapshotInProgress && this.pendingUpdate)
        {
            //Fire the actual logic to update the screen if a query event was cached during snapshot recall.
            this.pendingUpdate = false;
            UncheckNode(this.cachedPathUpdateResult);
        }
    }

    /// <summary>
    /// Event handler for polling the valid state of the queried path.
    /// </summary>
    /// <param name="sender">The control generating this event, ignored.</param>
    /// <param name="e">
    /// The parameters passed along with this event, must be a <see cref="LedValueEventArgs"/>. Anything
    /// but "On" unqueries the path.
    /// </param>
    private void OnPathInUseChanged(object sender, ValueEventArgs e)
    {
        LedValueEventArgs args = e as LedValueEventArgs;
        if (args == null)
        {
            return;
        }

        // Any status other than On, including Flash, counts as the path no longer being valid and
        // ends the query.
        if (args.LedStatus != LedStatus.On)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Queried Path is invalid. Unquerying path.");

            this.Unquery();
        }
    }

    /// <summary>
    /// Event handler for query menu refocus
    /// </summary>
    /// <param name="sender">The control generating this event, ignored.</param>
    /// <param name="e">
    /// The parameters passed along with this event, must be a <see cref="LedValueEventArgs"/>. Anything
    /// but "Off" enables refocus.
    /// </param>
    private void OnFocusFaderQueryModeChanged(object sender, ValueEventArgs e)
    {
        LedValueEventArgs args = e as LedValueEventArgs;
        if (args == null)
        {
            return;
        }

        // Refocus is on for any status except Off.
        this.refocusEnabled = args.LedStatus != LedStatus.Off;
    }

    /// <summary>
    /// Event handler for polling the queried path.
    /// </summary>
    /// <param name="sender">The control generating this event, ignored.</param>
    /// <param name="e">
    /// The parameters passed along with this event, must be a <see cref="NameDisplayValueEventArgs"/>.
    /// If given a wrong argument type, "Unknown" path is reported.
    /// </param>
    private void OnQueriedPathLabelChanged(object sender, ValueEventArgs e)
    {
        NameDisplayValueEventArgs args = e as NameDisplayValueEventArgs;
        // A wrong argument type shows "Unknown" as the label instead of leaving the previous path
        // name displayed.
        string path = args == null ? "Unknown" : args.LongName;
        TextValueEventArgs textValueEventArgs = new TextValueEventArgs(path);
        severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Queried Path label is {0}", path);
        this.m_queryLabel.SetValue(textValueEventArgs);
    }

    /// <summary>
    ///     Sets the show mode of all paths, for a query invoked from the screen.
    /// </summary>
    public void SetQueryFromScreenQueryMode()
    {
        showFunctionModesConfig.SetAllPathsShowMode(ShowMode.QuickControls);
    }

    /// <summary>
    /// Queries a path.
    /// </summary>
    /// <param name="queriedPath">The path to query.</param>
    /// <param name="tileId">Tile ID of the tile this query originated from, or null if the source wasn't a Tile (e.g. an assign command)</param>
    public void Query(RegularAndRegularity queriedPath, int? tileId)
    {
        QueryFunction queryFn = this.GetQueryFunction(queriedPath);
        if (queryFn == null)
        {
            severityTraceSource.TraceEvent(TraceEventType.Error, 0, "Unable to retrieve QueryFunction for {0} {1}", queriedPath.Regularity, queriedPath.Regular);
            return;
        }

        QueryMode queryMode = this.GetQueryMode(queryFn.Regularity);
        ShowMode showMode = this.GetShowMode(queryFn.Regularity);
        // A path with no registered QueryFunction is rejected above, so the overload always
        // receives a known regularity here.
        this.Query(queriedPath, tileId, queryMode, showMode);
    }

    /// <summary>
    /// Queries a path.
    /// </summary>
    /// <param name="queriedPath">The path to query.</param>
    /// <param name="tileId">Tile ID of the tile this query originated from, or null if the source wasn't a Tile (e.g. an assign command)</param>
    /// <param name="queryMode">The query mode.</param>
    /// <param name="showMode">The display mode.</param>
    /// <param name="enableRangeSelection">If set, the query hold function is also entered and the route in selection is assigned. false by default</param>
    public void Query(RegularAndRegularity queriedPath, int? tileId, QueryMode queryMode, ShowMode showMode, bool enableRangeSelection = false)
    {
        //Ignoring any queries from disabled tiles
        if (tileId.HasValue && AreQueryButtonsDisabledOnTile(tileId.Value))
        {
            severityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Unexpected query request from tile {0} that has disabled query buttons", tileId);
            return;
        }

        // Captured before ResetQuery clears the current path. It tells listeners whether this
        // query replaced an earlier one.
        bool IsQueried = this.currentFunction.IsValidPath();
        // The rest of the method works on the swapped tile id, so a swapped tile acts like the
        // physical tile it stands in for.
        int? swappedTileId = tileId != null ? Singleton<SwapManager>.Instance.GetSwappedTileId(tileId.Value) : (int?) null;
        bool tileIdIsChannelTile = swappedTileId != null && ConsoleHardwareConfigStore.GetTileTypeFromTileId(swappedTileId.Value).IsChannelTileType();
        bool tileIdIsMasterTile = swappedTileId != null && ConsoleHardwareConfigStore.GetTileTypeFromTileId(swappedTileId.Value).IsMasterTileType();
        int? bayRegular = tileIdIsChannelTile ? ConsoleHardwareConfigStore.GetBayRegularFromTileId(swappedTileId.Value) : (int?) null;

        severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Querying function {0} {1} in {2} {3}", queriedPath.Regularity, queriedPath.Regular, queryMode, showMode);
        this.m_queryState.SendToDisplays(LedValueEventArgs.On);
        this.m_queryUnqueryVisibility.SetValue(EnumValueEventArgs<ShowMode>.GetEnumValueEventArgs(showMode));
        // For Compressed mode this flag blocks Unquery and null result updates while the old query
        // is cleared and the new one is set up. It is cleared again before propagation starts.
        this.queryInProgress = queryMode == QueryMode.Compressed;

        if (IsQueried)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Clear down the old query");
            this.ResetQuery();
        }

        // Master-tile queries always show on their own tile, even when refocus is on.
        bool forFocus = this.refocusEnabled && !tileIdIsMasterTile;
        // This second lookup can still be null, because the disabled-tile return above runs before
        // the existence check in the shorter overload. Hold functions are looked up the same way.
        var queryFunction = this.GetQueryFunction(queriedPath);
        QueryHoldFunction holdFunction = this.GetQueryHoldFunction(queriedPath);

        // The new path must be set before propagation, because UncheckNode and CreateQueryLayers
        // read the current path back from currentFunction.
        this.currentFunction.SetQueriedPath(queriedPath);
        this.currentTileId = swappedTileId;
        // A null platform tile id sends results to the focus fader instead of the originating
        // tile.
        int? platformTileId = forFocus ? (int?) null : this.currentTileId;
        this.currentQueryMode = queryMode;
        this.currentEnableRangeSelection = enableRangeSelection;

        var colour = queryMode == QueryMode.Compressed ? LedColourType.Yellow : LedColourType.Orange;
        queryFunction.SetBaseColour(colour, true);

        this.queryInProgress = false;
       
        queryFunction.StartQuery();
        if (enableRangeSelection)
        {
            // The hold function is entered only when range selection is requested.
            holdFunction.StartQuery();
        }

        var qAndR = new RegularAndRegularity(queryFunction.Regularity, queryFunction.Regular);
        // Propagation may call UncheckNode synchronously, so the query mode and range-selection
        // flag are stored above it.
        this.propagatorBlock.Query(qAndR, this.UncheckNode);

        OnQuery e = this.OnQueryEvent;
        if (e != null)
        {
            var eventInfo = new OnQueryInfo(platformTileId, bayRegular, IsQueried, queryMode, showMode, queriedPath, tileIdIsMasterTile);
            e(eventInfo);
        }

        foreach (var keyVal in m_bayQueryState)
        {
            var bayReg = keyVal.Key;
            var isQueriedChan = tileIdIsChannelTile && bayReg == bayRegular;
            // With refocus off, the queried channel's own bay is shown as Off. That keeps its
            // query buttons usable, and every other bay lights On. Example: with a query from a
            // channel tile in bay 2, bays 1 and 3 go On and bay 2 goes Off.
            var isVisible = refocusEnabled || !isQueriedChan;
            keyVal.Value.SendToDisplays(isVisible ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
        // The label and path-in-use controls follow the new path. From then on, OnPathInUseChanged
        // can end the query when that path goes away.
        Assigner.TheAssigner.AssignByName(this.m_queryAssignedLabel, "PathLabel", queriedPath.Regularity, queriedPath.Regular, 0, AssignerFunctionLocation.Here);
        Assigner.TheAssigner.AssignByName(this.m_queryPathInUse, "PathInUse", queriedPath.Regularity, queriedPath.Regular, 0, AssignerFunctionLocation.Here);
        Singleton<LayerManager>.Instance.SetLayerAndBankQueryMode(platformTileId, true);
    }

    /// <summary>
    /// Determines whether query buttons are disabled on the specified tile.
    /// NOTE: The returned value does not depend on the queried path.
    /// </summary>
    /// <param name="tileId">ID of the tile that was picked.</param>
    public bool AreQueryButtonsDisabledOnTile(int tileId)
    {
        //Query buttons are disabled if:
        // - current query mode is Compressed
        // - picked tile is a channel tile
        // - the query state of the tile's bay is not off
        var targetTileId = Singleton<SwapManager>.Instance.GetSwappedTileId(tileId);
        // Only a Compressed query disables buttons. After an Unquery, currentQueryMode keeps its
        // last value.
        bool queryModeCompressed = this.currentQueryMode == QueryMode.Compressed;
        if (!queryModeCompressed)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "AreQueryButtonsDisabledOnTile false because query mode is not compressed");
            return false;
        }

        bool tileIsChanTile = ConsoleHardwareConfigStore.GetTileTypeFromTileId(targetTileId).IsChannelTileType();
        if (!tileIsChanTile)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "AreQueryButtonsDisabledOnTile false because query is not from a chan tile");
            return false;
        }

        int? bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(targetTileId);
        if (bayRegular == null)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "AreQueryButtonsDisabledOnTile false because unable to determine the queried bay regular");
            return false;
        }

        // Indexing throws if the bay regular is not one of the entries created in the constructor.
        var bayUpdateStateVal = this.m_bayQueryState[bayRegular.Value].LastDisplayedValue as LedValueEventArgs;
        // A bay that has never displayed a value counts as not showing results.
        if (bayUpdateStateVal == null)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "AreQueryButtonsDisabledOnTile false because bay {0}  wasn't showing query results", bayRegular);
            return false;
        }

        bool result = bayUpdateStateVal.LedStatus != LedStatus.Off;
        severityTraceSource.TraceEvent(TraceEventType.Verbose, 0, "AreQueryButtonsDisabledOnTile returning {0}", result);
        return result;
    }

    /// <summary>
    /// Rebuilds the query layer.
    /// </summary>
    public void RefreshQueryLayer()
    {
        // Does nothing when no path is queried, so a refresh cannot rebuild routes from stale
        // state.
        if (!this.currentFunction.IsValidPath())
        {
            return;
        }

        this.propagatorBlock.RefreshRoutes();
    }

    /// <summary>
    /// Resets current query.
    /// </summary>
    private void ResetQuery()
    {
        // Callers may call this with no active query, in which case it only traces.
        if (!this.currentFunction.IsValidPath())
        {
            severityTraceSource.TraceEvent(TraceEventType.Information, 0, "No Query in progress");
            return;
        }

        RegularAndRegularity current = this.currentFunction.CurrentRegularAndRegularity();

        var queryFunction = this.GetQueryFunction(current);
        // Both functions are assumed to be registered for the current path. A missing hold
        // function would fail here, even when the query ran without range selection.
        queryFunction.EndQuery();

        QueryHoldFunction holdFunction = this.GetQueryHoldFunction(current);
        holdFunction.EndQuery();

        // Propagation is stopped before the path is cleared, because result callbacks read the
        // current path.
        this.propagatorBlock.UnQuery();

        this.currentFunction.SetQueriedPath(null);
    }

    /// <summary>
    /// Unqueries current query.
    /// </summary>
    public void Unquery()
    {
        severityTraceSource.TraceEvent(TraceEventType.Information, 0, "Unquery");
        if (!this.currentFunction.IsValidPath())
        {
            severityTraceSource.TraceEvent(TraceEventType.Information, 0, "No Query in progress");
            return;
        }

        // Unquery requests that arrive while a Compressed query is starting are dropped, not
        // queued.
        if (this.queryInProgress)
        {
            severityTraceSource.TraceEvent(TraceEventType.Information, 0, "Ignoring unquery event");
            return;
        }

        this.m_queryState.SendToDisplays(LedValueEventArgs.Off);
        this.m_queryAssignState.SendToDisplays(LedValueEventArgs.Off);
        this.m_queryUnqueryVisibility.SetValue(EnumValueEventArgs<ShowMode>.GetEnumValueEventArgs(ShowMode.Routes));

        // Listeners hear about the unquery before the state is reset, so the queried path is still
        // readable.
        var e = this.OnUnQueryEvent;
        if (e != null)
        {
            e();
        }

        // Tile 0 is passed with the flag false, unlike Query, which passes the platform tile id.
        Singleton<LayerManager>.Instance.SetLayerAndBankQueryMode(0, false);

        this.ResetQuery();

        // Unassigning the path-in-use control stops this manager from being told about validity
        // for a path it no longer queries.
        Assigner.TheAssigner.AssignById(this.m_queryAssignedLabel, Assigner.TheAssigner.NoFunction.Id);
        Assigner.TheAssigner.AssignById(this.m_queryPathInUse, Assigner.TheAssigner.NoFunction.Id);

        this.currentFunction.SetQueriedPath(null);

        foreach (var keyVal in m_bayQueryState)
        {
            keyVal.Value.SendToDisplays(LedValueEventArgs.Off);
        }

        // Reset to 0, not null, so later CreateQueryLayers calls get 0 as their tile id.
        this.currentTileId = 0;
    }

    /// <summary>
    /// Lights the query functions of the paths routed in and out of the queried path.
    /// </summary>
    /// <param name="queryResult">The query result.</param>
    private void UpdateQueryFunctionLeds(QueryResult queryResult)
    {
        QueryFunction current = this.GetQueryFunction(this.currentFunction.CurrentRegularAndRegularity());
        foreach (var function in this.queryFunctions.Values)
        {
            var rc = function;
            // A null result clears every LED, including the queried path's own LED, and makes
            // every function valid again.
            if (queryResult == null)
            {
                rc.SendToDisplays(LedValueEventArgs.Off);
                rc.SetValidity(true);
            }
            else
            {
                if (Equals(rc, current))
                {
                    // Skip - this is the selected tile
                }
                else
                {
                    // Paths routed in are checked first, so a path that is both routed in and
                    // routed out lights in the routed-in colour.
                    bool contained = queryResult.RoutedPathsIn.Any(path => rc.Regular == path.Value.Regular && rc.Regularity == path.Value.Regularity);
                    bool input = queryResult.RoutedPathsOut.Any(path => rc.Regular == path.Value.Regular && rc.Regularity == path.Value.Regularity);
                    if (contained)
                    {
                        rc.SetBaseColour(LedColourType.Yellow, true);
                        rc.SendToDisplays(LedValueEventArgs.On);
                        rc.SetOutputValidity(OutputValidity.OutputValid, true);
                    }
                    else if (input)
                    {
                        // VCA paths routed out use a different colour from other routed-out paths.
                        var baseColour = rc.Regularity.IsVca() ? LedColourType.Pink : LedColourType.Red;
                        rc.SetBaseColour(baseColour, true);
                        rc.SendToDisplays(LedValueEventArgs.On);
                        rc.SetOutputValidity(OutputValidity.OutputValid, true);
                    }
                    else
                    {
                        rc.SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the query layers from a query result.
    /// </summary>
    /// <param name="queryResult">The query result.</param>
    private void CreateQueryLayers(QueryResult queryResult)
    {
        QueryFunction current = this.GetQueryFunction(this.currentFunction.CurrentRegularAndRegularity());
        // Every function except the queried one is reset before layers are built, so no LED lit in
        // Expanded mode is left on.
        foreach (var function in this.queryFunctions.Values.Where(function => !Equals(function, current)))
        {
            function.SetValidity(true);
            function.SendToDisplays(LedValueEventArgs.Off);
        }

        // A clear replayed after Unquery finds no queried path; the layers are then only removed.
        RegularAndRegularity queried = this.currentFunction.CurrentRegularAndRegularity() ?? RegularAndRegularity.Empty;
        // With refocus on, layers go to tile 0 whatever tile started the query.
        int? layerTileId = this.refocusEnabled ? 0 : this.currentTileId;
        Singleton<LayerManager>.Instance.CreateQueryLayers(queried.Regularity, queried.Regular, layerTileId, queryResult);
    }

    /// <summary>
    /// Updates the node.
    /// </summary>
    /// <param name="queryResult">The query result.</param>
    internal void UncheckNode(QueryResult queryResult)
    {
        // Cached before any early return, so a later snapshot replay or GetMappedQueryRouteIn uses
        // the latest result even when this update is dropped.
        this.cachedPathUpdateResult = queryResult;
        // Only null results are dropped while a Compressed query is starting. Real results still
        // go through.
        if (this.queryInProgress && queryResult == null)
        {
            severityTraceSource.TraceEvent(TraceEventType.Information, 0, "Ignoring query update");
            return;
        }

        if (snapshotInProgress)
        {
            severityTraceSource.TraceEvent(TraceEventType.Information, 0, "Suspending update due to snapshot fire");
            this.pendingUpdate = true;
            return;
        }

        // Expanded mode lights LEDs on the functions. Every other mode builds query layers.
        if (this.currentQueryMode == QueryMode.Expanded)
        {
            UpdateQueryFunctionLeds(queryResult);
        }
        else
        {
            this.CreateQueryLayers(queryResult);
        }

        // Route selection is offered only for a non-null result on a query started with range
        // selection. Otherwise any earlier assignment is withdrawn.
        if (queryResult == null || !currentEnableRangeSelection)
        {
            this.m_queryAssignState.SendToDisplays(LedValueEventArgs.Off);
            TileSelectSwitchManager.Instance.DeAssign("QuerySelectRouteInFunction()", 0);
        }
        else
        {
            // Uses Unquery as the callback, so making a selection ends the query.
            TileSelectSwitchManager.Instance.Assign("QuerySelectRouteInFunction()", 
                                                           0, 
                                                           true, 
                                                           SelectSwitchManager.SelectSwitchMode.SingleSelect, 
                                                           AssignerFunctionLocation.Here, 
                                                           LedValueEventArgs.Flash, 
                                                           Unquery);

            this.m_queryAssignState.SendToDisplays(LedValueEventArgs.On);
        }

        // Listeners are told even for a null result, but not for updates that are deferred or
        // dropped above.
        var eventLocal = this.OnQueryResultEvent;
        if (eventLocal != null)
        {
            eventLocal(queryResult);
        }
    }

    /// <summary>
    /// Registers a query function.
    /// </summary>
    /// <param name="queryFunction">The query function to register.</param>
    public void RegisterQueryFunction(QueryFunction queryFunction)
    {
        RegularAndRegularity key = new RegularAndRegularity(queryFunction.Regularity, queryFunction.Regular);
        // Dictionary.Add throws if this regularity and regular pair is already registered.
        this.queryFunctions.Add(key, queryFunction);
    }

    /// <summary>
    /// Registers a query hold function.
    /// </summary>
    /// <param name="queryHoldFunction">The query hold function to register.</param>
    public void RegisterQueryHoldFunction(QueryHoldFunction queryHoldFunction)
    {
        RegularAndRegularity key = new RegularAndRegularity(queryHoldFunction.Regularity, queryHoldFunction.Regular);
        this.queryHoldFunctions.Add(key, queryHoldFunction);
    }

    /// <summary>
    /// Maps a queried faders route back into a network function id.
    /// </summary>
    /// <param name="regularity">The regularity to map.</param>
    /// <param name="regular">The regular to map.</param>
    /// <returns>It is a Network function Id</returns>
    public NetworkFunctionId GetMappedQueryRouteIn(AssignerRegularity regularity, int regular)
    {
        RegularAndRegularity source;
        RegularAndRegularity target;
        // Source and target are resolved against the last cached result, which may be null or
        // belong to an earlier query.
        QueryUtils.DetermineSourceAndDestination(this.cachedPathUpdateResult, new RegularAndRegularity(regularity, regular), out source, out target);

        if (source == null || target == null)
        {
            // When no source or target can be resolved, the NoFunction id is returned instead of
            // null.
            return new NetworkFunctionId(Assigner.TheAssigner.NoFunction.Id, null, null, null, null, null);
        }

        AssignerRegularity forFaderAssignerRegularity = source.Regularity;
        int forFaderRegular = source.Regular;

        string functionName = "FaderGrouping";
        int forPathHardwareRoutePosition = target.Regular;
        // VCA targets map to "FaderGrouping". Any other target is named after its regularity
        // followed by "RouteIn".
        if (!target.Regularity.IsVca())
        {
            functionName = "RouteIn";
            functionName = target.Regularity + functionName;
        }

        return new NetworkFunctionId(functionName, forFaderAssignerRegularity, forFaderRegular, forPathHardwareRoutePosition, AssignerFunctionLocation.Here);
    }
}
}
