/*
 * A singleton that coordinates one query at a time over registered views and generators, each
 * keyed by a regularity and regular pair. CleanBitmapAndTestStream clears any previous query and
 * records the new pair, ID and mode. It primes the view and generator, then asks
 * _virtualConnections to navigate, with ExitFunctionAndTestStream as the callback. That callback
 * stores the returned end-point tree, and then either lights the end-point views or hands the tree
 * to LineProviderRegistryTree, depending on the stored mode. ProcessBuilder ends the query and
 * resets the shared fields, and DomainQueueRegistryTree calls it before it rewrites the
 * per-regularity query modes.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;
using GraphicsAssigner;

namespace FrontPanel.Shared
{
    public class NetworkListRegistryTree : Singleton<NetworkListRegistryTree>, ReferenceDesignerRegistryTree, DockingPaneHelperRegistryTree
    {
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("QueryManager", true);

        /// <summary>
        /// Views are keyed by the pair built from each view's own Regularity and Regular.
        /// Dictionary.Add in QuoteIconAndTestStream throws if the same pair is registered twice.
        /// </summary>
        private readonly IDictionary<RegularAndRegularity, DisableableAssignerFunction> _registeredViews =
            new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();

        /// <summary>
        /// Generators are keyed the same way as views, and a duplicate pair also throws on Add.
        /// </summary>
        private readonly IDictionary<RegularAndRegularity, DisableableAssignerFunction> _registeredGenerators =
            new Dictionary<RegularAndRegularity, DisableableAssignerFunction>();

        /// <summary>
        /// Raised after a query starts, with the query ID, whether it replaced a running query, and
        /// both modes.
        /// </summary>
        public event EmulatorQueueRegistryTree nextLog;
        /// <summary>
        /// Raised at the end of every processed navigation callback with the end-point tree, which
        /// may be null.
        /// </summary>
        public event MenuItemEditorRegistryTree handlerPosition;
        /// <summary>
        /// Raised by ProcessBuilder when it actually ends a query.
        /// </summary>
        public event StubSerializerRegistryTree previousOptions;

        /// <summary>
        /// This is the query mode per regularity, and QueryingModeForRegularity passes
        /// QueryMode.Querying to ConnectWindow as the fallback for it.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, QueryMode> _queryingPaths = new Dictionary<AssignerRegularity, QueryMode>();
        /// <summary>
        /// This is the unquerying show mode per regularity, and ProcessOutlineAndTestStream passes
        /// ShowMode.NotUnquerying to ConnectWindow as the fallback for it.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, ShowMode> _unqueryingPaths = new Dictionary<AssignerRegularity, ShowMode>();
        private readonly StubInfoRegistryTree _queryingState;
        private TeltanexTableRegistryTree _virtualConnections;
        /// <summary>
        /// Holds the latest tree from the navigation callback, stored before any early return, and
        /// DeployDrive reads it.
        /// </summary>
        private MemoryDictionaryRegistryTree _rootNode;
        /// <summary>
        /// The pair under query, or null when no query runs; AttachDatabase, FreeImageAndTestStream
        /// and ProcessBuilder all return early on null.
        /// </summary>
        private RegularAndRegularity _query;
        private int _queryID;
        private AutoEventAssignerControl _queriedPathLabel;
        private StreamSiteRegistryTree _queriedPathLabelFunc;
        FileProviderRegistryTree _queryState;
        /// <summary>
        /// Chooses the callback branch: Unquerying goes to HideDomainAndTestStream, and any other
        /// mode goes to ResolveResourceAndTestStream.
        /// </summary>
        private QueryMode _lastQueryType;
        /// <summary>
        /// Copied from the last parameter of CleanBitmapAndTestStream; when true and the tree is
        /// non-null, the callback calls QuoteSymbol instead of RebuildImage.
        /// </summary>
        private bool _lastUpdateWasAnUpdate;

        /// <summary>
        /// True only between the start of a Querying-mode query and the reset just before
        /// navigation. While it is true, ProcessBuilder returns early and a null-tree callback is
        /// dropped. Being volatile, each read sees the latest write from any thread.
        /// </summary>
        private volatile bool _gotUpdate;

        public NetworkListRegistryTree()
        {
            _queryingState = new StubInfoRegistryTree();
            _queryState = new FileProviderRegistryTree("QueryManager.QueryState", AssignerRegularity.RouteOut, 0, 0);

            _queriedPathLabel = new AutoEventAssignerControl("QueryManager.QueriedPathLabel", AssignerRegularity.RouteOut, 0, 0);
            // Any display change on the path label is forwarded, through QueriedPathChanged, as
            // text to _queriedPathLabelFunc.
            _queriedPathLabel.DisplayChanged += QueriedPathChanged;

            _queriedPathLabelFunc = new StreamSiteRegistryTree("QueryManager.QueriedPathLabelFunc", AssignerRegularity.RouteOut, 0, 0, "");


            _virtualConnections = new TeltanexTableRegistryTree();
            // Registers this instance with the line provider and the toolbar's QuoteDisk as a
            // DockingPaneHelperRegistryTree.
            Singleton<LineProviderRegistryTree>.Instance.CloseAddinAndTestStream((DockingPaneHelperRegistryTree)this);
            ToolbarEditorRegistryTree.QuoteDisk.DisconnectDialog((DockingPaneHelperRegistryTree)this);
        }
        
        public void PublishSymbolAndTestStream(AssignerRegularity regularity, QueryMode queryingMode)
        {
            // The indexer overwrites any earlier mode for the same regularity instead of throwing.
            _queryingPaths[regularity] = queryingMode;
        }

        public void AllocateTextFileAndTestStream(AssignerRegularity regularity, ShowMode queryingMode)
        {
            _unqueryingPaths[regularity] = queryingMode;
        }

        private QueryMode QueryingModeForRegularity(AssignerRegularity regularity)
        {
            return AssemblyResolverStubLoader.ConnectWindow(_queryingPaths, regularity, QueryMode.Querying);
        }

        internal ShowMode ProcessOutlineAndTestStream(AssignerRegularity regularity)
        {
            return AssemblyResolverStubLoader.ConnectWindow(_unqueryingPaths, regularity, ShowMode.NotUnquerying);
        }

        private ActivityDictionaryRegistryTree ViewForLocation(RegularAndRegularity regularAndRegularity)
        {
            // The "as" cast yields null if the stored function is not an
            // ActivityDictionaryRegistryTree, and null is also passed as the lookup fallback.
            return AssemblyResolverStubLoader.ConnectWindow(_registeredViews, regularAndRegularity, null) as ActivityDictionaryRegistryTree;
        }

        //Return the DisableableAssignerFunction for the given regularity and regular
        private DiskListRegistryTree GeneratorForLocation(RegularAndRegularity regularAndRegularity)
        {
            // This returns null when the stored function is not a DiskListRegistryTree.
            return AssemblyResolverStubLoader.ConnectWindow(_registeredGenerators, regularAndRegularity, null) as DiskListRegistryTree;
        }

        //Event handler for AutoEventAssignerControl. Raise a QueriedDisplay text change.
        private void QueriedPathChanged(object sender, ValueEventArgs e)
        {
            var displayEventArgs = e as NameDisplayValueEventArgs;
            // Falls back to the text "Unknown" when the event args are not
            // NameDisplayValueEventArgs.
            var name = displayEventArgs == null ? "Unknown" : displayEventArgs.LongName;
            var pathChange = new TextValueEventArgs(name);
            _queriedPathLabelFunc.ProcessForm(pathChange, false);
        }

        public void ReplaceLineAndTestStream()
        {
            // Sets the querying state to UnqueryingComplete without touching the current query.
            _queryingState.LoadControl(ShowMode.UnqueryingComplete);
        }

        /// <summary>
        /// The modes come from the view's own Regularity, not from the pair passed in. An
        /// unregistered pair is logged as an error and starts no query.
        /// </summary>
        public void CleanBitmapAndTestStream(RegularAndRegularity regularAndRegularity, int queryID)
        {
            ActivityDictionaryRegistryTree view = ViewForLocation(regularAndRegularity);
            if(view == null)
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to retrieve QueryFunction for {0} {1}", regularAndRegularity.Regularity, regularAndRegularity.Regular);
                return;
            }
            QueryMode queryMode = QueryingModeForRegularity(view.Regularity);
            ShowMode unqueryingMode = ProcessOutlineAndTestStream(view.Regularity);
            CleanBitmapAndTestStream(regularAndRegularity, queryID, queryMode, unqueryingMode);
        }

        public void CleanBitmapAndTestStream(RegularAndRegularity regularAndRegularity, int queryID, QueryMode queryMode, ShowMode unqueryingMode, bool iAmDoingThisBecauseIReallyUnderstandWhatIAmDoing = false)
        {
            Severity.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Querying function {0} {1} in {2} {3}", regularAndRegularity.Regularity, regularAndRegularity.Regular, queryMode, unqueryingMode);

            // Publishes true on the QueryState control, and ProcessBuilder later publishes false.
            _queryState.ProcessForm(BoolValueEventArgs.True, false);

            var overridingQuery = false;

            // In Querying mode, this makes teardown and colour changes below ignore any
            // ProcessBuilder call or null-tree callback they trigger.
            _gotUpdate = queryMode == QueryMode.Querying;
            //do this first so that we can test the strategy for this regularity & regular
            if (_query != null)
            {
                // Reported to nextLog subscribers so they can tell a replacement from a fresh
                // query.
                overridingQuery = true;
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Clear down the old query");
                FreeImageAndTestStream();
            }
            // This is assigned only after the old query is cleared, because FreeImageAndTestStream
            // sets _query to null.
            _query = regularAndRegularity;
            // Both lookups must succeed, because the view and the generator are dereferenced below
            // without a null check.
            ActivityDictionaryRegistryTree queryFunction = ViewForLocation(regularAndRegularity);
            DiskListRegistryTree queryFunctionGenerator = GeneratorForLocation(regularAndRegularity);
            _queryID = Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(queryID);
            _lastQueryType = queryMode;
            _lastUpdateWasAnUpdate = iAmDoingThisBecauseIReallyUnderstandWhatIAmDoing;
            
            // Querying shows the view in slow blue, and every other mode shows it in fast blue.
            LedColourType colour = queryMode == QueryMode.Querying ? LedColourType.BlueSlow : LedColourType.BlueFast;

            queryFunction.SetBaseColour(colour, true);
            // Cleared before navigation so that the callback from NavigateSolution is processed.
            _gotUpdate = false;
            
            //set up the current query function for path finding
            queryFunctionGenerator.CleanBitmapAndTestStream();
            queryFunction.CleanBitmapAndTestStream();

            //Undertake the query
            var regularAndRegularity2 = new RegularAndRegularity(queryFunction.Regularity, queryFunction.Regular);
            // The pair is rebuilt from the view's own fields, and the resulting tree arrives in
            // ExitFunctionAndTestStream.
            _virtualConnections.NavigateSolution(regularAndRegularity2, ExitFunctionAndTestStream);

            //let anyone subscribed to the event know that a query has gone
            EmulatorQueueRegistryTree handler = nextLog;
            if(handler != null)
            {
                var args = new AssemblyStackRegistryTree(_queryID, overridingQuery, queryMode, unqueryingMode);
                handler(args);
            }

            //get the strategy to request the queriedpath for us (can't do it in this thread)
            Assigner.TheAssigner.AssignByName(_queriedPathLabel, "PathLabel", regularAndRegularity.Regularity, regularAndRegularity.Regular, 0, AssignerFunctionLocation.ServerComms);

            // Tells the line provider the new query ID with true; ProcessBuilder later sends 0 and
            // false.
            Singleton<LineProviderRegistryTree>.Instance.BatchBuildIconAndTestStream(_queryID, true);
        }

        public void AttachDatabase()
        {
            // HideMethod is called only while a query is in progress.
            if(_query == null)
            {
                return;
            }
            _virtualConnections.HideMethod();
        }

        /// <summary>
        /// Tears down the current query's view and generator and sorts the connections. It leaves
        /// _queryID and the QueryState control unchanged, so the caller handles those.
        /// </summary>
        private void FreeImageAndTestStream()
        {
            if(_query == null)
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Query in progress");
                return;
            }
            ActivityDictionaryRegistryTree queryFunction = ViewForLocation(_query);
            // The looked-up view and generator are dereferenced without a check, so both must
            // still be registered for _query.
            queryFunction.ProcessBuilder();

            DiskListRegistryTree queryFunctionGenerator = GeneratorForLocation(_query);
            queryFunctionGenerator.ProcessBuilder();
            _virtualConnections.SortForm();

            _query = null;
        }

        public void ProcessBuilder()
        {
            Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Unquery");
            if(_query == null)
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Query in progress");
                return;
            }

            // A stop request that arrives while a Querying-mode query is still starting is
            // dropped, so the new query survives.
            if(_gotUpdate)
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Ignoring unquery event");
                return;
            }

            // The order is state false, the previousOptions event, the line-provider reset, and
            // then teardown, so subscribers run while the query's view is still set up.
            _queryState.ProcessForm(BoolValueEventArgs.False, false);

            StubSerializerRegistryTree unqueryingHandler = previousOptions;
            if(unqueryingHandler != null)
            {
                unqueryingHandler();
            }

            Singleton<LineProviderRegistryTree>.Instance.BatchBuildIconAndTestStream(0, false);

            FreeImageAndTestStream();

            _query = null;
            _queryID = 0;
        }

        // When we're unquerying we want to highlight all the places that would be
        // revealed if we were querying, this saves the user having to unquery the node
        // before being able to see the full detail of the tree.
        // Chances are they want to know more about where we are and what's
        // around, not having to unquery is super useful
        private void HideDomainAndTestStream(MemoryDictionaryRegistryTree endPoints)
        {
            ActivityDictionaryRegistryTree currentQueryFunction = ViewForLocation(_query);

            // Entries in UnregisterEditor are checked first, so a view in both collections is lit
            // slow blue. Views in neither collection are switched off, but their validity stays
            // unchanged.
            foreach(DisableableAssignerFunction view in _registeredViews.Values)
            {
                if(endPoints == null)
                {
                    // no tree selected so hide them all
                    view.SendToDisplays(LedValueEventArgs.Off);
                    // With no tree, every view is switched off and marked valid, including the
                    // current one.
                    view.SetValidity(true);
                    continue;
                }
                //Skip the current selected widget : we may want to query to it in this function
                if(!Equals(view, currentQueryFunction))
                {
                    bool isUnregisteredEndPoint = endPoints.UnregisterEditor.Any(urlList => view.Regular == urlList.Value.Regular && view.Regularity == urlList.Value.Regularity);
                    bool isInsertEndPoint = endPoints.InsertPane.Any(urlList => view.Regular == urlList.Value.Regular && view.Regularity == urlList.Value.Regularity);
                    //if there is a tree selected and this view is an end point make it visible
                    if(isUnregisteredEndPoint)
                    {
                        view.SetBaseColour(LedColourType.BlueSlow, true);
                        view.SendToDisplays(LedValueEventArgs.On);
                        view.SetOutputValidity(OutputValidity.Valid, true);
                        continue;
                    }
                    if(isInsertEndPoint)
                    {
                        // Insert end points are cyan when CopyDockingPane returns true for the
                        // view's regularity, and green otherwise.
                        LedColourType colour = ImageEditorStubLoader.CopyDockingPane(view.Regularity) ? LedColourType.Cyan : LedColourType.Green;
                        view.SetBaseColour(colour, true);
                        view.SendToDisplays(LedValueEventArgs.On);
                        view.SetOutputValidity(OutputValidity.Valid, true);
                        continue;
                    }
                    //a tree is selected but this one is not an end point make it invisible
                    view.SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Switches off and validates every view except the current one, then passes the tree with
        /// the query pair and ID to the line provider. A non-null _query is required.
        /// </summary>
        private void ResolveResourceAndTestStream(MemoryDictionaryRegistryTree endPoints)
        {
            ActivityDictionaryRegistryTree currentQueryFunction = ViewForLocation(_query);

            foreach(DisableableAssignerFunction view in _registeredViews.Values)
            {
                //Skip the current selected widget : we may want to query to it in this function
                if(!Equals(view, currentQueryFunction))
                {
                    view.SetValidity(true);
                    view.SendToDisplays(LedValueEventArgs.Off);
                }
            }
            Singleton<LineProviderRegistryTree>.Instance.ReplacePartitionAndTestStream(_query.Regularity, _query.Regular, _queryID, endPoints);
        }

        internal void ExitFunctionAndTestStream(MemoryDictionaryRegistryTree endPoints)
        {
            // This is stored before the ignore check, so DeployDrive sees even a dropped tree.
            _rootNode = endPoints;

            // Only a null tree is dropped during the _gotUpdate window, while a real tree is still
            // processed.
            if(_gotUpdate && endPoints == null)
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Ignoring query update", _gotUpdate);
                return;
            }

            if(_lastQueryType == QueryMode.Unquerying)
            {
                HideDomainAndTestStream(endPoints);
            }
            else
            {
                ResolveResourceAndTestStream(endPoints);
            }

            if(endPoints == null || !_lastUpdateWasAnUpdate)
            {
                ToolbarEditorRegistryTree.QuoteDisk.RebuildImage("QuerySelectRouteInFunction()", 0);
            }
            else
            {
                // ProcessBuilder is passed as the callback to QuoteSymbol, with a fast-flash LED
                // value.
                ToolbarEditorRegistryTree.QuoteDisk.QuoteSymbol("QuerySelectRouteInFunction()", 0, true, SelectionAttributeRegistryTree.ClientDesignerRegistryTree.Remote, AssignerFunctionLocation.ServerComms, LedValueEventArgs.FastFlash, new SelectionAttributeRegistryTree.StreamTableRegistryTree(ProcessBuilder));

            }
            MenuItemEditorRegistryTree handler = handlerPosition;
            if(handler != null)
            {
                handler(endPoints);
            }
        }

        public void QuoteIconAndTestStream(ActivityDictionaryRegistryTree view)
        {

            var regularAndLabel = new RegularAndRegularity(view.Regularity, view.Regular);
            // Throws ArgumentException if a view with the same Regularity and Regular is already
            // registered.
            _registeredViews.Add(regularAndLabel, view);
        }

        public void AllocateEditorAndTestStream(DiskListRegistryTree generator)
        {
            RegularAndRegularity regularAndLabel = new RegularAndRegularity(generator.Regularity, generator.Regular);
            _registeredGenerators.Add(regularAndLabel, generator);
        }

        /// <summary>
        /// Resolves a function ID for a pair from the last stored tree. If TestStream yields no
        /// view pair or no generator pair, it returns the assigner's NoFunction ID with an Unknown
        /// location.
        /// </summary>
        public NetworkFunctionId DeployDrive(AssignerRegularity regularity, int regular)
        {
            var nickname = new RegularAndRegularity(regularity, regular);
            RegularAndRegularity queryFunctionRegularAndLabel, queryFunctionGeneratorRegularAndLabel;
            FunctionSerializerRegistryTree.TestStream(_rootNode, nickname, out queryFunctionRegularAndLabel, out queryFunctionGeneratorRegularAndLabel);
            if(queryFunctionRegularAndLabel == null || queryFunctionGeneratorRegularAndLabel == null)
            {
                return new NetworkFunctionId(Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Unknown);
            }
            var strategyCategory = queryFunctionRegularAndLabel.Regularity;
            var regularStrategyType = queryFunctionRegularAndLabel.Regular;
            // The ID stays "FaderGrouping" when CopyDockingPane is true for the generator's
            // regularity. Otherwise it becomes that regularity's text plus "RouteIn", so a
            // generator with AssignerRegularity.RouteOut would give "RouteOutRouteIn".
            var strategyID = "FaderGrouping";

            var generatorRegular = queryFunctionGeneratorRegularAndLabel.Regular;
            if(!ImageEditorStubLoader.CopyDockingPane(queryFunctionGeneratorRegularAndLabel.Regularity))
            {
                strategyID = "RouteIn";
                strategyID = queryFunctionGeneratorRegularAndLabel.Regularity + strategyID;
            }
            // The category and type come from the view pair, and only the regular comes from the
            // generator pair.
            return  new NetworkFunctionId(strategyID, strategyCategory, regularStrategyType, generatorRegular, AssignerFunctionLocation.ServerComms);
        }

        public delegate void StreamTypeRegistryTree(AssignerRegularity regularity, int regular, int tileId, MemoryDictionaryRegistryTree queryData);
    }

    /// <summary>
    /// A query-mode control whose hardware update stops the running query, then stores its value as
    /// the query mode for both its path type and that path type's ToDry counterpart.
    /// </summary>
    class DomainQueueRegistryTree : ReferenceContextRegistryTree<QueryMode>
    {
        private AssignerRegularity _pathType;

        public DomainQueueRegistryTree(string section, AssignerRegularity regularity, int regular, int tileId, EnumValueEventArgs<QueryMode> port, AssignerRegularity pathType) : base(port, null)
        {
            PathType = pathType;
            // Builds the control as a query-mode radio display labelled "Mode" and "Query Mode"
            // for the given section, regularity, regular and tile.
            PrintFunction(new ResourceTreeRegistryTree<QueryMode>(section, regularity, regular, tileId, new [] { "Mode", "Query Mode" }, this, DisplayAs.QueryRadio),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.None),
                new ToolboxOptionsRegistryTree(this));
        }

        public AssignerRegularity PathType
        {
            get { return _pathType; }
            private set { _pathType = value; }
        }

        protected override void UpdateHardware()
        {
            AssignerRegularity otherRegularity = PathType.ToDry();

            // The query is stopped first, so the new mode applies to the next query rather than to
            // the running one.
            Singleton<NetworkListRegistryTree>.Instance.ProcessBuilder();
            // The same value from DisconnectReference is stored for both regularities, so the pair
            // always share one mode.
            Singleton<NetworkListRegistryTree>.Instance.PublishSymbolAndTestStream(PathType, DisconnectReference.EnumValue);
            Singleton<NetworkListRegistryTree>.Instance.PublishSymbolAndTestStream(otherRegularity, DisconnectReference.EnumValue);
            
        }
    }
}
