namespace PRIRORA.Routing.ViewModels.MelleNor
{
	/// <summary>
	/// A row of the XY routing grid (written from its callers, 259's grid view model and table
	/// builder): the destination's label and its cell in each source's column.
	/// </summary>
	public class MelleNorDestinationLabel
	{
		public MelleNorDestinationLabel(string label, MelleNorDestination[] destinations)
		{
			Label = label;
			Destinations = destinations;
		}

		public string Label { get; private set; }

		/// <summary>
		/// The row's cells, one per source.
		/// </summary>
		public MelleNorDestination[] Destinations { get; private set; }
	}
}
