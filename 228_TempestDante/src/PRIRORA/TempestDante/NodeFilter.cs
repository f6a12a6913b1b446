using System;
using SolteRen.Browsing;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Encapsulates the filter of 'NetworkNode'.
	/// </summary>
    public class NodeFilter
    {
        private readonly Predicate<NetworkNode> predicate;

		/// <summary>
		/// Creates a new instance of the <see cref="NodeFilter"/> class.
		/// </summary>
		/// <param name="predicate">A predicate that specifies the filter of network nodes.</param>
        public NodeFilter(Predicate<NetworkNode> predicate)
        {
            // Stored as given with no null check; Predicate returns this same delegate.
            this.predicate = predicate;
        }

		/// <summary>
		/// Returns a predicate that specifies the filter of network nodes.
		/// </summary>
        public Predicate<NetworkNode> Predicate => predicate;
    }
}
