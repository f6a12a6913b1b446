/*
 * Builds soft-key function menus for each kind of signal path enabled by the console options,
 * caches them per event menu type, and assembles the cached trees into a "Path Functions" menu.
 * The static constructor reads Options.Options once to fix which path kinds exist and in what
 * order. SearchPath walks that list and calls UncheckGroup for each kind; UncheckGroup reads the
 * viewer's display-to-path maps and the PathRegularityConfig capability checks to build one node
 * per visible path, and calls CloneAction for each routing target list. Results go into
 * nextKeywords, keyed by menu type and then by path kind. GenerateDomain reads them back in list
 * order, so SearchPath must run for a menu type before GenerateDomain can return anything under
 * its root; RebuildBookmark passes the same list to PathLabelsMonitor, whose labels FindToolbox
 * uses as item text.
 */
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.Common;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.MenuLists.Helpers;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIConfig = PRIRORA.UIConfig;
using Viewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer;


namespace ViewModel
{


    /// <summary>
    /// Instance state is only nextKeywords, a two-level dictionary from event menu type to path
    /// kind to the finished menu node for that kind. UncheckGroup writes it and GenerateDomain
    /// reads it, while the path-kind list in optionsCache is static and shared by every instance.
    /// </summary>
    internal sealed class ReferenceHelperViewOptions
    : XmlFileViewOptions
    {




        /// <summary>
        /// Passed as the last argument to every FragmentNodeItems call. Inside CloneAction a string
        /// parameter with the same name hides this constant, so that method has to qualify it with
        /// the class name.
        /// </summary>
        public const int activeNames = 12;

        /// <summary>
        /// Ordered list of the path kinds the menus cover, filled once by the static constructor.
        /// It fixes both which kinds UncheckGroup will build and the order in which GenerateDomain
        /// attaches them.
        /// </summary>
        private static readonly NetworkTypes.AssignerRegularity[] optionsCache;

        // mode => group
        private readonly System.Collections.Generic.Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, System.Collections.Generic.Dictionary<NetworkTypes.AssignerRegularity, MenuListNode>>
        nextKeywords =
            new System.Collections.Generic.Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, System.Collections.Generic.Dictionary<NetworkTypes.AssignerRegularity, MenuListNode>>();


        /// <summary>
        /// Runs once, before the type is first used, so the Options.Options flags are read a single
        /// time. A flag that changes later has no effect on optionsCache for the rest of the
        /// process.
        /// </summary>
        static ReferenceHelperViewOptions()
        {
            System.Collections.Generic.List<NetworkTypes.AssignerRegularity> regularities;

            // Dry paths change the base list from four kinds to eight, with each dry kind placed
            // right after its wet kind. That adjacency is why the dry entries are listed inline
            // here rather than appended at the end.
            if( !Options.Options.HasDryPaths )
            {
                regularities = new System.Collections.Generic.List<NetworkTypes.AssignerRegularity>
                {
                    NetworkTypes.AssignerRegularity.Channel,
                    NetworkTypes.AssignerRegularity.Stem,
                    NetworkTypes.AssignerRegularity.Aux,
                    NetworkTypes.AssignerRegularity.Master
                };
            }
            else
            {
                regularities = new System.Collections.Generic.List<NetworkTypes.AssignerRegularity>
                {
                    NetworkTypes.AssignerRegularity.Channel,
                    NetworkTypes.AssignerRegularity.ChannelDry,
                    NetworkTypes.AssignerRegularity.Stem,
                    NetworkTypes.AssignerRegularity.StemDry,
                    NetworkTypes.AssignerRegularity.Aux,
                    NetworkTypes.AssignerRegularity.AuxDry,
                    NetworkTypes.AssignerRegularity.Master,
                    NetworkTypes.AssignerRegularity.MasterDry
                };
            }

            // The optional kinds are appended in a fixed order after the base kinds. For example,
            // with dry paths off and only matrices and mix-minus enabled, the list is Channel,
            // Stem, Aux, Master, Matrix, MixMinusIn, Source. The list length can be 5 to 10
            // without dry paths and 9 to 14 with them.
            if( Options.Options.HasMatrices )
            {
                regularities.Add( NetworkTypes.AssignerRegularity.Matrix );
            }

            if( Options.Options.HasTalkbackPaths )
            {
                regularities.Add( NetworkTypes.AssignerRegularity.Talkback );
            }

            if( Options.Options.HasSoloBussesAndChans )
            {
                regularities.Add( NetworkTypes.AssignerRegularity.SoloBus );
            }

            if( Options.Options.HasTrackBusPaths )
            {
                regularities.Add( NetworkTypes.AssignerRegularity.TrackBus );
            }

            if( Options.Options.HasMixMinusPaths )
            {
                regularities.Add( NetworkTypes.AssignerRegularity.MixMinusIn );
            }

            // Source is added whatever the flags say, so it is always the last entry and the list
            // is never empty.
            regularities.Add( NetworkTypes.AssignerRegularity.Source );

            // Frozen into an array, so later lookups (including the Linq Contains in UncheckGroup)
            // work on a list that no longer grows.
            optionsCache = regularities.ToArray();
        }


        /// <summary>
        /// A new instance starts with an empty nextKeywords. GenerateDomain returns only an empty
        /// "Path Functions" node until SearchPath has been called for the requested menu type.
        /// </summary>
        public ReferenceHelperViewOptions()
        {
        }


        /// <summary>
        /// Registers every kind in optionsCache with PathLabelsMonitor. The labels that monitor
        /// returns are what FindToolbox puts on menu items, so this should run before menus are
        /// built if custom labels are expected.
        /// </summary>
        public void RebuildBookmark()
        {
            // The static array itself is passed on; no copy is made here.
            var theRegularities = optionsCache;

            PathLabelsMonitor.MonitorRegularities( theRegularities );
        }

        /// <summary>
        /// Picks the text for one path's menu entry. The parameters are, in order, the path kind,
        /// the path number used for the label lookup, and the display number used as the fallback.
        /// </summary>
        private static string FindToolbox(
            NetworkTypes.AssignerRegularity nameToken,
            int reasonCount,
            int syncObjectLength )
        {

                // If PathLabelsMonitor has no label (returns null) for that kind and path number,
                // the display number is used instead. For example, a path with path number 7 shown
                // as display 3 and no label becomes "3". The invariant culture keeps the digits
                // the same whatever locale the UI runs in.
                return
                    PathLabelsMonitor.GetPathLabel( nameToken, reasonCount )
                    ??  syncObjectLength.ToString(
                            System.Globalization.CultureInfo.InvariantCulture );
        }


        /// <summary>
        /// Builds a fresh root for the given menu type from nodes that UncheckGroup cached earlier.
        /// It does no path or config lookups of its own, so its result is only as current as the
        /// last SearchPath call for that menu type.
        /// </summary>
        public PRIRORA.UIFramework.MenuListNode GenerateDomain(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType nameToken)
        {

            // The root is created even when nothing is cached, so callers always get a node back,
            // possibly with no children.
            var startNode = SaveClient(  "Path Functions" );

            System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.UIFramework.MenuListNode> entries;
            // A menu type that SearchPath has never processed has no entry, and the root is
            // returned empty.
            if( this.nextKeywords.TryGetValue(nameToken, out entries) )
            {
                // Iterating optionsCache rather than the dictionary keeps the submenus in the
                // static constructor's order (Channel first, Source last), whatever order the
                // entries were inserted in.
                foreach( PRIRORA.NetworkTypes.AssignerRegularity regularity in optionsCache )
                {
                    PRIRORA.UIFramework.MenuListNode clone;
                    // Kinds with no stored node, or whose stored node has no children, are left
                    // out, so empty path kinds never appear as dead submenus. The node from the
                    // dictionary is handed to AddChild as it is; the variable name does not mean a
                    // clone call is made.
                    if( entries.TryGetValue( regularity, out clone ) && clone.ReadOnlyChildren.Count > 0 )
                    {
                        startNode.AddChild( clone );
                    }
                } // next
            }

            return startNode;

        } // GenerateDomain

        /// <summary>
        /// Rebuilds every cached path-kind menu for one menu type by calling UncheckGroup for each
        /// entry of optionsCache in order. Kinds that come out empty have their old entry removed,
        /// so a repeated call also clears stale entries.
        /// </summary>
        public void SearchPath(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType nameToken)
        {
            foreach (var value in optionsCache)
            {
                UncheckGroup(nameToken, value);
            }
        } // Search Path

        /// <summary>
        /// Builds the list of routing targets for one source path. The parameters are, in order:
        /// the target kind, the submenu label, the source path's kind, the source path number, and
        /// the source path's text. The result holds one item per visible path of the target kind.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode CloneAction(
            NetworkTypes.AssignerRegularity nameToken,
            string reasonCount,
            NetworkTypes.AssignerRegularity syncObjectLength,
            int activeKeywords,
            string activeNames)
        {

            // The label passed in, such as "Master Route In", becomes this submenu's title.
            var startNode = SaveClient( reasonCount );

            // maps turns a display number into a path number for the target kind; weird is the
            // list of display numbers that are currently visible for that kind.
            var maps  = Viewer.TheViewer.GetDisplayToRegular( nameToken );
            var weird = Viewer.TheViewer.GetVisibleDisplayNumbers( nameToken );

            // Items are added in the order of the visible display list, so the target list matches
            // what the viewer shows.
            foreach( var displayNumber in weird )
            {
                var pathNumber = maps[displayNumber];

                // Stops a path being offered as a route target into itself. The check compares
                // path numbers, not display numbers, and applies only when source and target are
                // the same kind. For example, if a Stem path numbered 5 routes to stems, its Stem
                // Route In list leaves out Stem 5 but still lists every other visible stem.
                if( nameToken == syncObjectLength && pathNumber == activeKeywords ) continue;

                // The function name comes from the target kind's enum name plus "RouteIn"; for
                // example Master gives "MasterRouteIn". The source kind and path go in the third
                // and fourth arguments, as in every item UncheckGroup builds, and the fifth
                // argument carries the target path number where simple functions pass 0.
                var item = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    FindToolbox( nameToken, pathNumber, displayNumber ),
                    nameToken.ToString() + "RouteIn",
                    syncObjectLength,
                    activeKeywords,
                    pathNumber,
                    NetworkTypes.AssignerFunctionLocation.SoftKey,
                    true,
                    activeNames,
                    null,
                    null);

                var node =
                    new PRIRORA.UIFramework.FunctionMenuListNode( item );
                startNode.AddChild( node );

            } // next

            // Only a non-empty list is passed through FragmentNodeItems, with the display list and
            // the class constant. The empty node returned otherwise lets the caller's HasSubMenu
            // check drop it.
            if( startNode.HasSubMenu )
            {
                return PRIRORA.ViewModel.MenuLists.MenuListExtensions.FragmentNodeItems( startNode, weird, ReferenceHelperViewOptions.activeNames );
            }

            return startNode;
        } // CloneAction

        /// <summary>
        /// Builds and caches the menu for one path kind under one menu type. The parameters are the
        /// menu type and the path kind. Each visible path gets a group of function items whose
        /// contents depend on what PathRegularityConfig reports for that kind, plus optional
        /// Routing and Backfeed Controls submenus.
        /// </summary>
        private void UncheckGroup(
            PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType nameToken,
            NetworkTypes.AssignerRegularity reasonCount )
        {
            // Kinds outside optionsCache are ignored, so nextKeywords only ever holds kinds from
            // that list. This is what lets GenerateDomain find every entry by walking
            // optionsCache.
            if( !optionsCache.Contains( reasonCount ) ) return;

            // reuse existing menu structures
            System.Collections.Generic.Dictionary<NetworkTypes.AssignerRegularity, MenuListNode> map;
            // The per-menu-type dictionary is created on first use and kept afterwards, so later
            // calls for other kinds of the same menu type add to it.
            if( !this.nextKeywords.TryGetValue( nameToken, out map ) )
            {
                map =
                    new System.Collections.Generic.Dictionary<NetworkTypes.AssignerRegularity, MenuListNode>();
                this.nextKeywords[ nameToken ] = map;
            }

            // The top node for the kind carries the kind's long label; the group for each path is
            // placed under it.
            var startNode = SaveClient( PRIRORA.NetworkTypes.AssignerRegularityHelper.LongLabel( reasonCount ) );

            var maps = Viewer.TheViewer.GetDisplayToRegular( reasonCount );
            var weird = Viewer.TheViewer.GetVisibleDisplayNumbers( reasonCount );

            // Walks every entry of the visible display list; display numbers are then
            // mapped to path numbers through maps.
            for( int i = 1, length = weird.Count; i <= length; ++i )
            {
                // The 1-based counter is turned back into a 0-based index here, so positions 0
                // through Count-1 are read. An empty visible list skips the loop, and the kind's
                // cached entry is then removed below.
                var displayId0 = weird[ i-1 ];

                var pathId0 = maps[ displayId0 ];
                // The path text is worked out once and reused. It titles the group and is also
                // passed as the text argument of every item and routing list built for this path.
                var myText = FindToolbox( reasonCount, pathId0, displayId0 );

                // One group per path. It is kept only if at least one capability or routing check
                // below adds something to it.
                var group = SaveClient( myText );

                // special conditions:
                #region Event generator
                if( PRIRORA.UIConfig.PathRegularityConfig.HasMute( reasonCount ) )
                {
                    // Every item in this region follows the same pattern: a display label, a
                    // function name, the path's kind and number, 0 as the fifth argument, the
                    // SoftKey location, true, and the path text. Only the label, the function name
                    // and the capability check that guards it change from item to item.
                    var fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Mute",
                        "FaderMute",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null );

                    group.AddChild(
                        new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );
                }

                if( PRIRORA.UIConfig.PathRegularityConfig.HasSolo( reasonCount ) )
                {
                    var fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Solo",
                        "Solo",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null );

                    var node =
                        new PRIRORA.UIFramework.FunctionMenuListNode(fun);
                    group.AddChild(node);
                }

                // A single check adds two items, AFL then PFL.
                if( PRIRORA.UIConfig.PathRegularityConfig.HasAflPfl( reasonCount ) )
                {
                    NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem fun;

                    fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "AFL",
                        "AFL",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    fun =  new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "PFL",
                        "PFL",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // aflpfl

                if( PRIRORA.UIConfig.PathRegularityConfig.HasInputTone( reasonCount ) )
                {
                    var fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                          "Input Tone",
                          "InputTone",
                          reasonCount,
                          pathId0,
                          0,
                          NetworkTypes.AssignerFunctionLocation.SoftKey,
                          true,
                          myText,
                          null,
                          null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // Tone

                // This single check adds four items in a fixed order: Tone, Ident, Talkback and
                // Local Talkback.
                if( PRIRORA.UIConfig.PathRegularityConfig.HasToneIdTbInject( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Tone",
                            "Tone",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Ident",
                            "Ident",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );


                    fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Talkback",
                            "Talkback",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Local Talkback",
                            "LocalTalkback",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // 440ident

                if( PRIRORA.UIConfig.PathRegularityConfig.HasTalkbackInject( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "TB IN",
                            "TalkbackOnOffSwitch",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // talkback inject

                if( PRIRORA.UIConfig.PathRegularityConfig.HasCueInput( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Cue",
                            "Cue",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // 440cue

                // The items added here depend on the menu type as well as the kind. EventSource
                // gets the separate "SourceAIn" and "SourceBIn" functions, and EventDestination
                // gets the two toggle functions. Any other menu type gets nothing from this check,
                // even when the kind supports it.
                if( PRIRORA.UIConfig.PathRegularityConfig.HasIntercancellingABInputs( reasonCount ) )
                {
                    if( nameToken == PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType.EventSource )
                    {
                        var fun = new
                            NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                                "Input A",
                                "SourceAIn",
                                reasonCount,
                                pathId0,
                                0,
                                NetworkTypes.AssignerFunctionLocation.SoftKey,
                                true,
                                myText,
                                null,
                                null );
                        group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                        fun = new
                            NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                                "Input B",
                                "SourceBIn",
                                reasonCount,
                                pathId0,
                                0,
                                NetworkTypes.AssignerFunctionLocation.SoftKey,
                                true,
                                myText,
                                null,
                                null );
                        group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );
                    }
                    else if( nameToken == PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType.EventDestination )
                    {
                        var fun = new
                            NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                                "Input A/B",
                                "SourceInToggle",
                                reasonCount,
                                pathId0,
                                0,
                                NetworkTypes.AssignerFunctionLocation.SoftKey,
                                true,
                                myText,
                                null,
                                null );
                        group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                        fun = new
                            NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                                "Input B",
                                "SourceBInToggle",
                                reasonCount,
                                pathId0,
                                0,
                                NetworkTypes.AssignerFunctionLocation.SoftKey,
                                true,
                                myText,
                                null,
                                null );
                        group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    } // Destinations only

                } // a/b switch

                // HasTwoInserts is checked only inside this branch, so Insert B can never appear
                // without Insert A.
                if( PRIRORA.UIConfig.PathRegularityConfig.HasOneOrMoreInserts( reasonCount ) )
                {
                    var fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Insert A",
                        "InsertInA",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    if( PRIRORA.UIConfig.PathRegularityConfig.HasTwoInserts( reasonCount ) )
                    {
                        fun = new NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                          "Insert B",
                          "InsertInB",
                          reasonCount,
                          pathId0,
                          0,
                          NetworkTypes.AssignerFunctionLocation.SoftKey,
                          true,
                          myText,
                          null,
                          null );

                        group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    } // double inserts.

                } // invokes insert a or b.

                if( PRIRORA.UIConfig.PathRegularityConfig.HasDirectOutMute( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem
                            ("Output Mute",
                             "OutputMute",
                             reasonCount,
                             pathId0,
                             0,
                             NetworkTypes.AssignerFunctionLocation.SoftKey,
                             true,
                             myText,
                             null,
                             null);

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // Direct output mute

                // Dynamics adds two items, Comp IN then Gate IN. The EQ check below likewise adds
                // EQ IN then Filter IN.
                if( PRIRORA.UIConfig.PathRegularityConfig.HasDynamics( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Comp IN",
                        "CompIn",
                        reasonCount,
                        pathId0,
                        0,
                        NetworkTypes.AssignerFunctionLocation.SoftKey,
                        true,
                        myText,
                        null,
                        null);
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Gate IN",
                            "GateIn",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // Dynamics.

                if( PRIRORA.UIConfig.PathRegularityConfig.HasEQ( reasonCount ) )
                {

                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "EQ IN",
                            "EQIn",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                    fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Filter IN",
                            "FilterIn",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );

                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // EQ

                if( PRIRORA.UIConfig.PathRegularityConfig.HasDelay( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Delay IN",
                            "DelayIn",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // Delay

                if( PRIRORA.UIConfig.PathRegularityConfig.HasAllPass( reasonCount ) )
                {
                    var fun = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "All Pass IN",
                            "AllPassIn",
                             reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    group.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( fun ) );

                } // All Pass
                #endregion




                // Routing submenu for this path, filled by CloneAction calls for each kind of
                // target this path's kind can route to.
                var rExp = SaveClient( "Routing" );
                // Masters, stems and auxes each get a dry-target list as well when
                // Options.Options.HasDryPaths is set; mix-minus and track-bus targets have no dry
                // variant. Target lists are built from the viewer whether or not the target kind
                // is in optionsCache.
                if( PRIRORA.UIConfig.PathRegularityConfig.RoutesToMasters( reasonCount, false ) )
                {
                    var clone = this.CloneAction(
                        NetworkTypes.AssignerRegularity.Master,
                        "Master Route In",
                        reasonCount,
                        pathId0,
                        myText);

                    // Each target list is attached only if it has items. A target kind with no
                    // visible paths, or whose only visible path is the source path itself, adds
                    // nothing.
                    if( clone.HasSubMenu )
                    {
                        rExp.AddChild( clone );
                    }

                    if( Options.Options.HasDryPaths )
                    {
                        var clone2 = this.CloneAction(
                            NetworkTypes.AssignerRegularity.MasterDry,
                            "Dry Master Route In",
                            reasonCount,
                            pathId0,
                            myText);

                        if( clone2.HasSubMenu )
                        {
                            rExp.AddChild( clone2 );
                        }
                    }
                }

                if( PRIRORA.UIConfig.PathRegularityConfig.RoutesToStems( reasonCount, false ) )
                {
                    var clone = this.CloneAction(
                        NetworkTypes.AssignerRegularity.Stem,
                        "Stem Route In",
                        reasonCount,
                        pathId0,
                        myText);

                    if( clone.HasSubMenu )
                    {
                        rExp.AddChild( clone );
                    }

                    if( Options.Options.HasDryPaths )
                    {
                        var clone2 = this.CloneAction(
                            NetworkTypes.AssignerRegularity.StemDry,
                            "Dry Stem Route In",
                            reasonCount,
                            pathId0,
                            myText);

                        if( clone2.HasSubMenu )
                        {
                            rExp.AddChild( clone2 );
                        }
                    }
                }

                // Each CloneAction call walks every visible path of the target kind for every
                // source path. For example, 4 visible channels routing to 3 visible auxes produce
                // 12 aux route items across the channel groups.
                if( PRIRORA.UIConfig.PathRegularityConfig.RoutesToAuxes( reasonCount, false ) )
                {
                    var clone = this.CloneAction(
                        NetworkTypes.AssignerRegularity.Aux,
                        "Aux Route In",
                        reasonCount,
                        pathId0,
                        myText);

                    if( clone.HasSubMenu )
                    {
                        rExp.AddChild( clone );
                    }

                    if( Options.Options.HasDryPaths )
                    {
                        var clone2 = this.CloneAction(
                            NetworkTypes.AssignerRegularity.AuxDry,
                            "Dry Aux Route In",
                            reasonCount,
                            pathId0,
                            myText);

                        if( clone2.HasSubMenu )
                        {
                            rExp.AddChild( clone2 );
                        }
                    }
                }

                if( PRIRORA.UIConfig.PathRegularityConfig.RoutesToMixMinuses( reasonCount, false ) )
                {
                    var clone = this.CloneAction(
                        NetworkTypes.AssignerRegularity.MixMinusIn,
                        "Mix Minus Route In",
                        reasonCount,
                        pathId0,
                        myText);

                    if( clone.HasSubMenu )
                    {
                        rExp.AddChild( clone );
                    }
                }

                if( PRIRORA.UIConfig.PathRegularityConfig.RoutesToTrackBusses( reasonCount, false ) )
                {
                    var clone = this.CloneAction(
                        NetworkTypes.AssignerRegularity.TrackBus,
                        "Track Route In",
                        reasonCount,
                        pathId0,
                        myText);

                    if( clone.HasSubMenu )
                    {
                        rExp.AddChild( clone );
                    }
                }

                // Routing is attached only when some target list survived, so a path with no
                // routable targets shows no empty Routing entry.
                if( rExp.HasSubMenu )
                {
                    group.AddChild( rExp );
                }


                // Unlike Routing, this submenu is attached as soon as the check passes. It always
                // holds seven items: AutoCue, BF Cue, BF Solo, BF TB, BF Local TB, BF Tone and BF
                // Ident. Apart from AutoCue, their function names use dotted forms such as
                // "Backfeed.Cue".
                if( PRIRORA.UIConfig.PathRegularityConfig.HasBackfeedControl( reasonCount ) )
                {
                    var rexp = SaveClient("Backfeed Controls");

                    var item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "AutoCue",
                            "AutoCue",
                             reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF Cue",
                            "Backfeed.Cue",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF Solo",
                            "Backfeed.OutputSolo",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF TB",
                            "Backfeed.Momentary.Talkback",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF Local TB",
                            "Backfeed.Momentary.LocalTalkback",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF Tone",
                            "Backfeed.Tone",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    item = new
                        NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "BF Ident",
                            "Backfeed.Ident",
                            reasonCount,
                            pathId0,
                            0,
                            NetworkTypes.AssignerFunctionLocation.SoftKey,
                            true,
                            myText,
                            null,
                            null );
                    rexp.AddChild( new PRIRORA.UIFramework.FunctionMenuListNode( item ) );

                    group.AddChild( rexp );
                } // backfeed



                // A path for which no check added anything is left out of the kind's menu, so the
                // visible display list and the menu can differ in length.
                if( group.HasSubMenu )
                {
                    startNode.AddChild( group );
                }

            } // end loop of paths for a regularity


            if( startNode.HasSubMenu )
            {
                // The map entry is written only when at least one path produced a function, so a
                // kind whose paths all come out empty has its entry removed and
                // is skipped by GenerateDomain.
                map[ reasonCount ] =
                    PRIRORA.ViewModel.MenuLists.MenuListExtensions.FragmentNodeItems( startNode, weird, activeNames );
                    
            }
            else
            {
                // Removing the entry, rather than leaving the earlier one, keeps GenerateDomain
                // from showing a menu for paths that no longer yield any functions.
                map.Remove( reasonCount );
            }

        } // UncheckGroup




	} // MenuList Options

} // End of ViewModel Namespace
