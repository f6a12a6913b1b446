/*
 * Event data with a list of AssignerRegularity values, copied to an array on construction and
 * cloned on every read so callers cannot alter it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
	public class RegularitiesEventArgs : System.EventArgs
	{
		private readonly AssignerRegularity[] regularities;

		public RegularitiesEventArgs(IEnumerable<AssignerRegularity> regularities)
		{
			this.regularities = regularities.ToArray();
		}

		public AssignerRegularity[] Regularities { get { return (AssignerRegularity[])regularities.Clone(); } }
	}
}
