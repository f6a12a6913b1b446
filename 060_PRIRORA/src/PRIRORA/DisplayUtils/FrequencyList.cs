using System.Collections.Generic;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Class to hold a bumch of frequencies for display on a frequency analyzer graph
	/// </summary>
	public class FrequencyList
    {
		/// <summary>
		/// List of frequencies to plot
		/// </summary>
		public List<Frequency> List { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
        public FrequencyList()
        {
			// Starts empty and not null, so callers can add frequencies without creating the list
			// first.
			List = new List<Frequency>();
        }
    }
}
