using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;

namespace ViewModel
{
	/// <summary>
	/// Class encapsulating logic used to build the aux menu tree. Handles subscribing
	///  to path-label and map change events so that navigation nodes are rebuilt when label
	///  names change, to include names in menu paths.
	///  When the menu connector class creates the menu struct for sending to a tablet,
	///  it asks this class for the current menu tree.
	/// </summary>
	///
	internal sealed class AuxMenuBuilder
	{

		#region static
		/// <summary>
		/// Each page node under a path type holds at most this many entries, so 30 visible paths
		/// give pages "1-12", "13-24" and "25-30".
		/// </summary>
		private const int AuxAuthoriseMenuPageSize = 12;
		/// <summary>
		/// Label and map change events that arrive within this period are gathered into one batch,
		/// so a burst of changes costs one rebuild and one Changed event.
		/// </summary>
		private const int BatchPeriod = 500;
		private static readonly SeverityTraceSource LogSource = new SeverityTraceSource( "AuxMenuBuilder" );
		/// <summary>
		/// Static but assigned by every constructor, so the last instance built decides which path
		/// types all instances list.
		/// </summary>
		private static AssignerRegularity[] s_timerMap;
		#endregion


		#region public

		/// <summary>
		/// Constructor. Sets up for responding to events.
		/// </summary>
		public AuxMenuBuilder()
		{
			//start with an empty recent aux list
			m_recentAssignedPaths = new RecentAssignedItems();
			//subscribe to path label changes, to trigger navigation tree update
			SubscribeToLabelUpdates();
			//subscribe to map changes, to trigger navigation tree update
			SubscribeToMapUpdates();

			// The order of entries here sets the order of the type nodes in the menu, with inputs
			// always first.
			var timerMap = new List<AssignerRegularity>();
			if( !Options.Options.HasDryPaths )
			{
				timerMap.Add( AssignerRegularity.Input );
			}
			else
			{
				timerMap.Add( AssignerRegularity.Input );
				timerMap.Add( AssignerRegularity.Channel );
			}
			// Must be set before the first UpdateAuxNavigationMenu call below, which iterates this
			// array.
			s_timerMap = timerMap.ToArray( );

			PathLabelsMonitor.MonitorRegularities( s_timerMap );

			//ensure navigation tree is up to date
			UpdateAuxNavigationMenu();
		}


		/// <summary>
		/// Returns the top of the aux navigation tree.
		/// For use by MenuConnector to create the menu struct for this panel.
		/// </summary>
		public AuxAuthoriseMenuNode AuxBranch
		{
			get
			{
				return m_auxBranch;
			}

			private set
			{
				m_auxBranch = value;
			}
		}

		/// <summary>
		/// Returns the top of the recently-selected aux tree.
		/// For use by MenuConnector to create the menu struct for this panel.
		/// </summary>
		public AuxAuthoriseMenuNode RecentAuxSelections
		{
			get
			{
				return m_recentAuxSelections;
			}

			private set
			{
				m_recentAuxSelections = value;
			}
		}

		/// <summary>
		/// Event raised when the aux panel tree changes.
		/// This class signs up to update this panel when the underlying model triggers path-label changes,
		///  and so must update this panel.
		/// </summary>
		public event EventHandler Changed;
		#endregion

		#region private

		/// <summary>
		/// Subscribe to path label change event.
		/// </summary>
		private void SubscribeToLabelUpdates()
		{
			// Each batcher is captured only by the lambda added to the monitor event, so the
			// subscription keeps it alive for the life of that event source.
			var labelChangeBatcher = new Batcher<PathSpecifierEventArgs>( GetType().Name + ".PathLabelChange", LogSource, HandleBatchedPathLabelChanges, BatchPeriod );
			PathLabelsMonitor.PathLabelChanged += (_,batch) => labelChangeBatcher.AddData(batch);
		}


		/// <summary>
		/// Update the navigation tree.
		/// </summary>
		/// <param name="batch"></param>
		private void HandleBatchedPathLabelChanges( PathSpecifierEventArgs[] batch )
		{
			LogSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", batch.Length);
			//path names have changed, so rebuild the aux menu tree.
			UpdateAuxNavigationMenu( );
			//trigger event indicating this panel has changed
			OnChanged();
		}


		/// <summary>
		/// Subscribe to path-map-realisation event
		/// </summary>
		private void SubscribeToMapUpdates()
		{
			var labelChangeBatcher = new Batcher<AssignerRegularity>( GetType().Name + ".PathNumberMapChange", LogSource, HandleBatchedPathMapChanges, BatchPeriod );
			PathNumMapViewModel.Instance.MapChanged += (_,batch) => labelChangeBatcher.AddData(batch.Regularity);
		}


		/// <summary>
		/// Handle map-realisation change event.
		/// </summary>
		/// <param name="batch"></param>
		private void HandleBatchedPathMapChanges( AssignerRegularity[] batch )
		{
			//mapping of some path number to some realised dry number has changed, so rebuild the aux menu tree.
			UpdateAuxNavigationMenu( );
			//trigger event indicating this panel has changed
			OnChanged();
		}


		/// <summary>
		/// Obtain the name associated with the specified recall index, of the
		/// specified regularity type. If no name has been set up, returns the display number.
		/// </summary>
		/// <param name="regularity"></param>
		/// <param name="recallIndex"></param>
		/// <param name="regular"></param>
		/// <returns></returns>
		private static string GetPathDisplayLabel(AssignerRegularity regularity, int recallIndex, int regular)
		{
			// Falls back to the display number, in invariant culture, when no user label exists
			// for that path.
			return PathLabelsMonitor.GetPathLabel( regularity, recallIndex ) ?? regular.ToString(CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Add a path to the list of recently-selected aux (effectively
		///  a history of selection commands).
		///  This list will be used to create a menu panel on tablets, to allow quick
		///  re-selection of recently-used items.
		/// </summary>
		/// <param name="assignable"></param>
		public void SelectionMade( RegularAndRegularity assignable )
		{
			// The tree is rebuilt here and Changed is raised, so listeners see the new recent
			// list at once.
			m_recentAssignedPaths.AddNewElement( assignable );
			UpdateAuxNavigationMenu( );
			OnChanged();
		}


		/// <summary>
		/// Update the navigation tree, including the menu of recently-selected aux.
		/// This list will be used to create a menu panel on tablets, to allow quick
		/// re-selection of recently-used items.
		/// </summary>
		private void UpdateAuxNavigationMenu( )
		{
			// Both trees are built in locals and assigned only when complete, so readers of the
			// properties never see a half-built tree.
			var recentAuxSelections = CreateEmptyAuxNavigationMenuNode( "Recent" );

			foreach ( var pair in m_recentAssignedPaths.GetCopyOfRecentItems( ) )
			{
				var displayNumberToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular( pair.Regularity );
				var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers( pair.Regularity );
				// The stored Regular is a one-based position in the visible display list; entries
				// whose position no longer exists after a map change are skipped rather than
				// shown.
				if (pair.Regular - 1 >= 0 && pair.Regular - 1 < visibleDisplayNumbers.Count)
				{
					int displayNumber = visibleDisplayNumbers[ pair.Regular - 1 ];
					var regular = displayNumberToRegular[ displayNumber ];
					// The recent item carries the one-based position, as page items below carry
					// the one-based position i.
					var auxSelection = new AuxSelectionMenuItem( GetPathDisplayLabel( pair.Regularity, regular, displayNumber ), pair.Regularity, pair.Regular, 0, TabletConnectionCommand.Select );
					recentAuxSelections.AddChild( new AuxAuthoriseMenuNode( auxSelection ) );
				}
			}

			RecentAuxSelections = recentAuxSelections;

			var auxBranch = CreateEmptyAuxNavigationMenuNode( "Accept with" );

			// Distinct keeps the first occurrence of each type, so the order from the constructor
			// is kept.
			foreach ( var pathType in s_timerMap.Distinct().ToArray()) // order matters
			{
				var displayNumberToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular( pathType );
				var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers( pathType );

				var typeNode = CreateEmptyAuxNavigationMenuNode(AssignerRegularityNamesHelper.FullDisplayName(pathType));

				// Pages are counted from the visible list, which the entries are read from; hidden
				// paths get no entry.
				for ( int pageStart = 0; pageStart < visibleDisplayNumbers.Count; pageStart += AuxAuthoriseMenuPageSize )
				{
					int pageEnd = pageStart + AuxAuthoriseMenuPageSize;
					int pageRangeStart = pageStart + 1;
					// The last page is clipped to the count, so with 30 entries the third page
					// stops at 30 rather than 36.
					int pageRangeStop = Math.Min( visibleDisplayNumbers.Count, pageEnd );
					AuxAuthoriseMenuNode pageNode = CreateEmptyAuxNavigationMenuNode( pageRangeStart + "-" + pageRangeStop );

					for ( int i = pageRangeStart; i <= pageRangeStop; ++i )
					{
						int displayNumber = visibleDisplayNumbers[ i - 1 ];
						var regular = displayNumberToRegular[ displayNumber ];
						var auxSelection = new AuxSelectionMenuItem( GetPathDisplayLabel( pathType, regular, displayNumber ), pathType, i, 0, TabletConnectionCommand.Select );
						pageNode.AddChild( new AuxAuthoriseMenuNode( auxSelection ) );
					}

					typeNode.AddChild( pageNode );
				}

				auxBranch.AddChild( typeNode );
			}

			AuxBranch = auxBranch;
		}


		/// <summary>
		/// Creates a navigation tree node which is not a leaf node.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private static AuxAuthoriseMenuNode CreateEmptyAuxNavigationMenuNode( string text )
		{
			// Branch nodes use Ignore for both regularity and command so a tablet treats them as
			// navigation only, not as a selection.
			return new AuxAuthoriseMenuNode( new AuxSelectionMenuItem( text, AssignerRegularity.Ignore, 0, 0, TabletConnectionCommand.Ignore ) );
		}


		/// <summary>
		/// Raise event indicating this panel has changed.
		/// </summary>
		private void OnChanged()
		{
			// Copied to a local so a handler removed on another thread between the null check and
			// the call cannot cause a null dereference.
			var taskChanged = Changed;
			if ( taskChanged != null )
			{
				taskChanged( this, EventArgs.Empty );
			}
		}


		/// <summary>
		/// Root of the recently-selected aux commands menu tree.
		/// </summary>
		private AuxAuthoriseMenuNode m_recentAuxSelections;
		/// <summary>
		/// Root of the standard aux selection menu tree.
		/// </summary>
		private AuxAuthoriseMenuNode m_auxBranch;
		/// <summary>
		/// List of recently made aux selections.
		/// </summary>
		private readonly RecentAssignedItems m_recentAssignedPaths;

		#endregion
	}
}
