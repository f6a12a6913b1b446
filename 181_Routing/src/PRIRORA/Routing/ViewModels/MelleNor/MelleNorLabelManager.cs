namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// The labels of the XY routing grid's sources (columns) and destinations (rows) (written from
	/// its callers, 259's grid view model and table builder and 258's grid control); it tells when
	/// the routes shown changed.
	/// </summary>
	public class MelleNorLabelManager
	{
		private List<string> sourceLabels = new List<string>();

		private List<MelleNorDestinationLabel> destinationLabels = new List<MelleNorDestinationLabel>();

		public event EventHandler RouteChanged;

		public List<string> SourceLabels
		{
			get { return sourceLabels; }
		}

		public int SourceCount
		{
			get { return sourceLabels.Count; }
		}

		public List<MelleNorDestinationLabel> DestinationLabels
		{
			get { return destinationLabels; }
		}

		public int DestinationCount
		{
			get { return destinationLabels.Count; }
		}

		/// <summary>
		/// The indices of the sources routed to more than one of the grid's destinations.
		/// </summary>
		public IEnumerable<int> IndicesOfSubjectsRoutedToMultipleDestinations
		{
			get
			{
				return Enumerable.Range(0, SourceCount)
					.Where(source => destinationLabels.Count(label => source < label.Destinations.Length && label.Destinations[source].IsRouted) > 1);
			}
		}

		/// <summary>
		/// Takes the labels of the grid's query results and tells that the routes shown changed.
		/// </summary>
		public void SetLabels(IEnumerable<string> sources, IEnumerable<MelleNorDestinationLabel> destinations)
		{
			sourceLabels = sources.ToList();
			destinationLabels = destinations.ToList();
			RouteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
