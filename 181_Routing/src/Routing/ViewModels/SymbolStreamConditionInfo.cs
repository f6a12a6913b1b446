/*
 * Abstract base for query results view models whose override of
 * UnregisterToolboxAndDisconnectNetwork does nothing with the given lists.
 */
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using PRIRORA.Routing.ViewModels;


namespace Routing.ViewModels
{
	internal abstract class SymbolStreamConditionInfo : QueryResultsViewModel
	{
		protected SymbolStreamConditionInfo ( )
		{
		}

		internal override void UnregisterToolboxAndDisconnectNetwork ( [NotNull] ObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> queryResultLists )
		{
		}
	}
}
