namespace PRIRORA.Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes.Routing;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using MelleNor;

	/// <summary>
	/// The routable domains of one I/O style, queried with no subject (written from its callers, 258's
	/// XY grid control and 259's grid view model): their result trees make the grid's source or
	/// destination domain menu, and the domain picked in it is the one the grid shows.
	/// </summary>
	public class NoSubjectsRoutableQueryViewModel : RoutableDomainsQueryViewModel
	{
		private readonly IoStyle ioStyle;

		private XyRoutableDomainsLeafViewModel selectedRoutableDomain;

		public NoSubjectsRoutableQueryViewModel(IoStyle ioStyle, RoutableQueryRefresher refreshHandler, IServiceClientContextProvider contextProvider)
			: base(refreshHandler, contextProvider)
		{
			this.ioStyle = ioStyle;
		}

		public event EventHandler SelectedRoutableDomainChanged;

		/// <summary>
		/// The domain menu: one node per result tree of the query.
		/// </summary>
		public IEnumerable<XyRoutableDomainsViewModel> Tree
		{
			get { return FilteredResults.SelectMany(results => results).Select(result => XyRoutableDomainsViewModel.Build(result)).ToList(); }
		}

		/// <summary>
		/// The domain the grid shows.
		/// </summary>
		public XyRoutableDomainsLeafViewModel SelectedRoutableDomain
		{
			get { return selectedRoutableDomain; }
			set
			{
				if (Equals(selectedRoutableDomain, value)) return;
				selectedRoutableDomain = value;
				OnPropertyChanged("SelectedRoutableDomain");
				SelectedRoutableDomainChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Starts the session with no subject; false when the service is not available.
		/// </summary>
		public bool Run()
		{
			return Run(new SubjectCollection((Subject)null, ioStyle));
		}
	}
}
