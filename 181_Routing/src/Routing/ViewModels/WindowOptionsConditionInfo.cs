/*
 * Extension rules over a list-stack change of routing result view models: one tests whether the
 * parent selection is a multiplexer with several child domains, the others deselect surplus items
 * in the target list.
 */
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.Routing.ViewModels;

namespace Routing.ViewModels
{
	internal static class WindowOptionsConditionInfo
	{
		public static bool ProcessPlugin ( [NotNull] this ReferenceStackConditionInfo<RoutingQueryResultViewModel> change )
		{
			if (!change.TargetListHasParent) return false;


			// An empty parent list or no selected parent gives null and so false; missing
			// ChildDomains also gives false.
			RoutingQueryResultViewModel _queryResult = change.ParentList.FirstOrDefault(queryResult => queryResult.IsSelected);

			return _queryResult != null &&
				   _queryResult.MostNestedWrappedQueryResult.Arrangement == PRIRORA.NetworkTypes.IODevice.Arrangement.Multiplexer &&
				   _queryResult.ChildDomains?.Count > 1;
		}

		public static void DisconnectNetwork ( [NotNull] this ReferenceStackConditionInfo<RoutingQueryResultViewModel> change, Address id )
		{
			// Only trims when more than two are selected; newly added items and the one whose
			// address equals id stay selected.
			if (change.TargetList.Count(queryResult => queryResult.IsSelected) <= 2) return;

			ReplaceControl(change, id);
		}

		public static void ReplaceControl ( [NotNull] this ReferenceStackConditionInfo<RoutingQueryResultViewModel> change, Address id )
		{
			foreach (RoutingQueryResultViewModel queryResult in change.TargetList.Where(item => item.IsSelected).Where(item => !change.CheckDirectoryAndDisconnectNetwork(item)).Where(item => !item.MostNestedWrappedQueryResult.Address.Equals(id))) queryResult.IsSelected = false;
		}
	}
}
