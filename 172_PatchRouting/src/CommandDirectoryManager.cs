using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PatchRouting
{
	/// <summary>
	/// Gathers route specifications in a chainable list; the list is exposed directly, so callers
	/// can change it.
	/// </summary>
	internal class CommandDirectoryManager
	{
		private readonly List<TextFileConverterDirectoryManager> routeSpecifications;

		public CommandDirectoryManager()
		{
			routeSpecifications = new List<TextFileConverterDirectoryManager>();
		}

		/// <summary>
		/// Adds a new routing specification to this specification
		/// </summary>
		/// <param name="source">Source to patch</param>
		/// <param name="dest">Dest to patch</param>
		/// <returns>Reference to this to support method chaining</returns>
		public CommandDirectoryManager ReplaceDomain(Address source, Address dest)
		{
			RouteSpecifications.Add(new TextFileConverterDirectoryManager(source, dest));
			return this;
		}

		/// <summary>
		/// Gets the routing specifications
		/// </summary>
		public List<TextFileConverterDirectoryManager> RouteSpecifications => routeSpecifications;
	}
}
