/*
 * Event data carrying a single AssignerRegularity value, fixed at construction.
 */
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
	public class RegularityEventArgs : System.EventArgs
	{
		private readonly AssignerRegularity regularity;

		public RegularityEventArgs(AssignerRegularity regularity)
		{
			this.regularity = regularity;
		}

		public AssignerRegularity Regularity { get { return regularity; } }
	}
}
