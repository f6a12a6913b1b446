/*
 * Builds two menu trees for aux selection: a Recent list from recently assigned items, and an
 * Accept with tree that has one node per regularity and groups of twelve positions under each.
 * Both trees are built new on construction, when a recent item is added, and when path label or
 * path number map events arrive through two loader objects. After construction, each rebuild
 * raises MenusChanged. Menu leaves identify an aux by regularity and by one-based position among
 * the visible display numbers. PathNumMapViewer maps that position to a regular, which is used
 * only to fetch the label.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace ViewModel
{
    /// <summary>
    ///     Builds the aux selection menus, including the menu of recently used aux selections.
    /// </summary>
    internal sealed class AuxMenuBuilder
    {
        /// <summary>
        /// Shared by both event loaders and used for the trace in OnPathLabelsChanged.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource( "AuxMenuBuilder", true );

        /// <summary>
        /// These regularities get path label assigner controls and an entry under Accept with.
        /// RebuildMenus takes Distinct over them, so a repeated value still yields one menu entry.
        /// </summary>
        private static readonly AssignerRegularity[] AuxRegularities = new[]
        {
            AssignerRegularity.RensaviaA,
            AssignerRegularity.RensaviaB, 
        }.Concat( Enumerable.Empty<AssignerRegularity>() ).ToArray();

        /// <summary>
        /// Number of positions per group node under each regularity. With 30 visible paths the
        /// groups are 1-12, 13-24 and 25-30.
        /// </summary>
        public const int GroupSize = 12;

        private readonly PathLabelsMonitor pathLabelsMonitor;

        private readonly Dictionary<AssignerRegularity, AuxAuthoriseMenuNode> auxNodes =
            new Dictionary<AssignerRegularity, AuxAuthoriseMenuNode>();

        /// <summary>
        /// Interval handed to both event loaders, so the label and map subscriptions use the same
        /// value.
        /// </summary>
        private const int BatchInterval = 500;
        /// <summary>
        /// Source of the Recent branch. Each rebuild takes a copy of its list, so the menu shows a
        /// change only after RebuildMenus runs.
        /// </summary>
        private readonly RecentAssignedItems recentItems;

        private AuxAuthoriseMenuNode auxBranch;
        private AuxAuthoriseMenuNode recentAuxSelections;

        /// <summary>
        /// recentItems is created first because RebuildMenus reads it. RebuildMenus runs last so
        /// AuxBranch and RecentAuxSelections are set before the constructor returns. MenusChanged
        /// is not raised here.
        /// </summary>
        public AuxMenuBuilder( PathLabelsMonitor pathLabelsMonitor )
        {
            recentItems = new RecentAssignedItems();

            this.pathLabelsMonitor = pathLabelsMonitor;

            SubscribeToPathLabelChanges( );
            SubscribeToPathNumberMapChanges( );

            this.pathLabelsMonitor.BuildPathLabelAssignerControls(AuxRegularities);
            RebuildMenus( );
        }

        /// <summary>
        /// Branch nodes carry AssignerRegularity.None, zeros and GotoMeterPageCommand. Only the
        /// leaves built in RebuildMenus carry a regularity, a position and SetRecentAccess.
        /// </summary>
        public static AuxAuthoriseMenuNode CreateMenuNode( string name )
        {
            var item = new AuxSelectionMenuItem( name, AssignerRegularity.None, 0, 0, ClientConnectionCommand.GotoMeterPageCommand );
            return new AuxAuthoriseMenuNode( item );
        }

        /// <summary>
        ///     The <see cref="AuxAuthoriseMenuNode"/> that is the top of the branch of all aux selection
        ///     nodes.
        /// </summary>
        /// <value>The aux branch.</value>
        public AuxAuthoriseMenuNode AuxBranch
        {
            get { return auxBranch; }
            private set { auxBranch = value; }
        }

        /// <summary>
        ///     The <see cref="AuxAuthoriseMenuNode"/> that is the top of the branch of recent aux selection
        ///     nodes.
        /// </summary>
        /// <value>The recent aux selections.</value>
        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get { return recentAuxSelections; }
            private set { recentAuxSelections = value; }
        }

        private void SubscribeToPathNumberMapChanges( )
        {
            // Each MapChanged event hands its regularity to the loader, whose callback receives an
            // array of regularities. OnPathNumberMapChanged rebuilds both trees whatever
            // regularities arrive.
            var batcher = new DockingPaneHelperStubLoader<AssignerRegularity>( GetType().Name + ".PathNumberMapChange", Log, OnPathNumberMapChanged, BatchInterval);
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += ( sender, e ) => batcher.LoadWindow( e.Regularity );
        }

        private void OnPathNumberMapChanged( AssignerRegularity[] regularities ) { 
			RebuildMenus( );
			OnMenusChanged();
		}

        private void SubscribeToPathLabelChanges()
        {
            // Path label events reach OnPathLabelsChanged as an array of their event args through
            // this loader. The loader has its own name, separate from the map loader.
            var batcher = new DockingPaneHelperStubLoader<PathSpecifierEventArgs>( GetType().Name + ".PathLabelChange", Log, OnPathLabelsChanged, BatchInterval);
            pathLabelsMonitor.PathLabelChanged += ( sender, e ) => batcher.LoadWindow( e );
        }

        /// <summary>
        /// Applies each change in order, then rebuilds once and raises MenusChanged once for the
        /// whole array, however many changes it holds.
        /// </summary>
        private void OnPathLabelsChanged( PathSpecifierEventArgs[] changes )
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);

            foreach ( PathSpecifierEventArgs change in changes ) {
                UpdatePathLabel(change.Regularity, change.Regular);
            }

            RebuildMenus();
            OnMenusChanged();
        }

        private void UpdatePathLabel( AssignerRegularity regularity, int regular )
        {
            // GetPathLabel may return null here. Unlike GetLabel there is no fallback, so a null
            // label is passed on to UpdateDisplayName.
            string label = pathLabelsMonitor.GetPathLabel(regularity, regular);

            AuxAuthoriseMenuNode node;

            // Regularities with no stored node are skipped. The rebuild in OnPathLabelsChanged
            // re-reads every label through GetLabel either way.
            if (auxNodes.TryGetValue(regularity, out node)) {
                UpdateDisplayName(node, regular, label);
            }
        }

        private string GetLabel( AssignerRegularity regularity, int regular, int displayNumber )
        {
            // A path with no label shows its display number: display number 7 with no label shows
            // "7". The invariant culture keeps that text the same in every locale.
            return pathLabelsMonitor.GetPathLabel( regularity, regular ) ?? displayNumber.ToString( CultureInfo.InvariantCulture );
        }

        public void AddRecentItem( RegularAndRegularity item )
        {
            // Adding a recent item rebuilds the menus and raises MenusChanged.
            recentItems.AddNewElement(item);
            RebuildMenus();
            OnMenusChanged();
        }

        /// <summary>
        /// Walks the whole subtree depth first, the root node included, and renames every item
        /// whose Regular equals regular, not only the first.
        /// </summary>
        public void UpdateDisplayName( AuxAuthoriseMenuNode node, int regular, string displayName )
        {
            AuxSelectionMenuItem item = node.Item;

            if ( item.Regular == regular ) {
                item.DisplayName = displayName;
            }

            foreach ( AuxAuthoriseMenuNode child in node.ReadOnlyChildren ) {
                UpdateDisplayName(child, regular, displayName);
            }
        }

        private void RebuildMenus()
        {
            // Both trees are built new on each call and then swapped in through the properties, so
            // callers holding the old root nodes keep the old trees.
            AuxAuthoriseMenuNode recent = CreateMenuNode("Recent");

            List<RegularAndRegularity> items = recentItems.GetCopyOfRecentItems();
            // A recent item's Regular is a one-based position among its regularity's visible
            // display numbers. Regular 3 reads visibleDisplayNumbers[2] and maps that display
            // number to a regular for the label. The menu item keeps 3.
            for ( int i = 0; i < items.Count; i++ ) {
                Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(items[i].Regularity);
                List<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(items[i].Regularity);

                // Positions below 1 or past the visible count are left out of the Recent menu
                // instead of throwing. This covers a recent item whose path is no longer visible
                // after a map change.
                if ( items[i].Regular - 1 >= 0 && items[i].Regular - 1 < visibleDisplayNumbers.Count ) {
                    int displayNumber = visibleDisplayNumbers[items[i].Regular - 1];
                    // The display-to-regular map must hold every visible display number, or this
                    // lookup throws KeyNotFoundException.
                    int regular = displayToRegular[displayNumber];
                    string label = GetLabel(items[i].Regularity, regular, displayNumber);

                    var item = new AuxSelectionMenuItem( label, items[i].Regularity, items[i].Regular, 0, ClientConnectionCommand.SetRecentAccess);
                    recent.AddChild( new AuxAuthoriseMenuNode( item ) );
                }
            }

            RecentAuxSelections = recent;

            AuxAuthoriseMenuNode acceptWith = CreateMenuNode("Accept with");
            AssignerRegularity[] regularities = AuxRegularities.Distinct().ToArray();
            foreach ( AssignerRegularity regularity in regularities ) {
                Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                List<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                AuxAuthoriseMenuNode regularityNode = CreateMenuNode( PRIRORA.DisplayUtils.AssignerRegularityNamesHelper.FullDisplayName( regularity ) );

                // For each group, low and high are one-based and inclusive, and high is cut to
                // count for the last group. A regularity with no visible paths gets a node with no
                // groups.
                for ( int count = visibleDisplayNumbers.Count, first = 0; first < count; first += GroupSize) {
                    int end = first + GroupSize;
                    int low = first + 1;
                    int high = Math.Min( count, end );
					string range = (low) + "-" + (high);

                    AuxAuthoriseMenuNode groupNode = CreateMenuNode( range );
                    for ( int position = low; position <= high; position++ ) {
                        // This reads visibleDisplayNumbers up to its own count; hidden paths get
                        // no entry.
                        int displayNumber = visibleDisplayNumbers[position - 1];
                        int regular = displayToRegular[displayNumber];
                        string label = GetLabel(regularity, regular, displayNumber);

                        // Here the item takes the one-based position, not the mapped regular,
                        // as recent items do. So Regular means the same thing in both branches.
                        var item = new AuxSelectionMenuItem(label, regularity, position, 0, ClientConnectionCommand.SetRecentAccess);
                        groupNode.AddChild(new AuxAuthoriseMenuNode(item));
                    }

                    regularityNode.AddChild( groupNode );
                }

                acceptWith.AddChild( regularityNode );
            }

            AuxBranch = acceptWith;
        }

        /// <summary>
        ///     Raised when the menus have been rebuilt after path label or path number map changes.
        /// </summary>
        public event EventHandler MenusChanged;

        private void OnMenusChanged()
        {
            // Copies the delegate to a local so that a handler removed between the null check and
            // the call cannot leave a null to invoke.
            EventHandler handler = MenusChanged;
            if ( handler != null ) {
                handler( this, EventArgs.Empty );
            }
        }
    }
}
