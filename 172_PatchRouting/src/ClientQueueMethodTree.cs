using System.Text;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// Used to store a source and destination in an agnostic way
	/// </summary>
	internal class ClientQueueMethodTree
	{
		/// <summary><see cref="MemoryOptionsMethodTree" /> source to store.</summary>
		private readonly MemoryOptionsMethodTree source;

		/// <summary><see cref="MenuTreeMethodTree" /> destination to store</summary>
		private readonly MenuTreeMethodTree destination;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientQueueMethodTree" />
		/// class.
		/// </summary>
		/// <param name="destination">Destination to store.</param>
		/// <param name="source">Source to store.</param>
		/// <remarks>This is essentialy NULL safe.  If there is no <paramref name="source"/>, then none will be stored.</remarks>
		public ClientQueueMethodTree(MenuTreeMethodTree destination, MemoryOptionsMethodTree source)
		{
			// A route must have a destination; a null source is allowed and means an empty input.
			PriroraAssert.Assert(destination != null);
			this.destination = destination;
			this.source = source;
		}

		/// <summary>
		/// Source of the route
		/// </summary>
		public MemoryOptionsMethodTree Source => source;

		/// <summary>
		/// Destination of the route
		/// </summary>
		public MenuTreeMethodTree Destination => destination;

		/// <summary>
		/// Return this object as a string for debugging purposes
		/// </summary>
		/// <returns>String version of this object</returns>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{Destination: ");
			stringBuilder.Append(Destination);
			stringBuilder.Append("; Source: ");
			// A null source appends nothing, giving "Source: }".
			stringBuilder.Append(Source);
			stringBuilder.Append("}");
			return stringBuilder.ToString();
		}
	}
}
