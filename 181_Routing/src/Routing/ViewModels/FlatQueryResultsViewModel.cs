/*
 * Abstract base for query result view models whose ConnectClientAndJoinDirectory override does
 * nothing with the passed result lists.
 */
using System.Collections.ObjectModel;
using PRIRORA.Routing.ViewModels;

namespace Routing.ViewModels
{
    internal abstract class FlatQueryResultsViewModel : QueryResultsViewModel
    {
        protected FlatQueryResultsViewModel()
        { }

        internal override void ConnectClientAndJoinDirectory(ObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> resultLists)
        {
            // NOP
        }
    }
}
