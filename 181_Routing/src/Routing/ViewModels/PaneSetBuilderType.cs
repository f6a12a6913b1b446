/*
 * Abstract query results view model whose override of the result-list hook is empty, so the
 * supplied collections go unused here.
 */
using System.Collections.ObjectModel;
using PRIRORA.Routing.ViewModels;


namespace Routing.ViewModels
{

    abstract class PaneSetBuilderType : QueryResultsViewModel
    {

        #region Ctors

        protected PaneSetBuilderType()
        {
        }

        #endregion

        internal override void ListVectorAndClearCommand(ObservableCollection<ObservableCollection<RoutingQueryResultViewModel>> resultLists)
        {
        }
    }
}
