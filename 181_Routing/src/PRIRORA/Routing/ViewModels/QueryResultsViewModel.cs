namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.UIFramework;

	/// <summary>
	/// The results a routing panel shows of its routable domains query (written from its callers,
	/// 253's routing subject view models): the result trees of every subject, those of the I/O style
	/// it shows when one is given, and the results the user selected among them.
	/// </summary>
	public abstract class QueryResultsViewModel : ViewModel
	{
		private List<RoutingQueryResultViewModel> results = new List<RoutingQueryResultViewModel>();

		protected QueryResultsViewModel(IoStyle resultsIoStyle)
		{
			ResultsIoStyle = resultsIoStyle;
		}

		/// <summary>
		/// The I/O style of the results shown; <see cref="IoStyle.None"/> shows every result.
		/// </summary>
		public IoStyle ResultsIoStyle { get; private set; }

		/// <summary>
		/// The result trees shown.
		/// </summary>
		public List<RoutingQueryResultViewModel> Results
		{
			get { return results; }
		}

		/// <summary>
		/// The selected results, in the order they are shown.
		/// </summary>
		public IEnumerable<RoutingQueryResultViewModel> SelectedResults
		{
			get { return SelectableResults.Where(result => result.IsSelected); }
		}

		/// <summary>
		/// The results the user can select, in the order they are shown.
		/// </summary>
		protected abstract IEnumerable<RoutingQueryResultViewModel> SelectableResults { get; }

		/// <summary>
		/// Shows the result trees of each subject.
		/// </summary>
		public void SetResults(IEnumerable<IEnumerable<RoutingQueryResultViewModel>> resultsOfSubjects)
		{
			results = resultsOfSubjects.SelectMany(subjectResults => subjectResults)
				.Where(result => ResultsIoStyle == IoStyle.None || result.MostNestedWrappedQueryResult.IoStyle == ResultsIoStyle)
				.ToList();
			OnPropertyChanged("Results");
			OnPropertyChanged("SelectedResults");
		}
	}
}
