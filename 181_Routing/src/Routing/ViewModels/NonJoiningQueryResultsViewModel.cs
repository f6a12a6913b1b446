/*
 * Abstract base that gives query results view models an empty JoinEditorAndClonePane, ignoring the
 * results passed in.
 */
namespace Routing.ViewModels
{
	using PRIRORA.Routing.ViewModels;
	using System.Collections.ObjectModel;

	internal abstract class NonJoiningQueryResultsViewModel : QueryResultsViewModel
	{
		protected NonJoiningQueryResultsViewModel()
		{
		}

		internal override void JoinEditorAndClonePane(ObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> results)
		{
			// No-op
		}
	}
}
