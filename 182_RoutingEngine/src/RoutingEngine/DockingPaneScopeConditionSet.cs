using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Stores results of applying tests over collections of addresses identifying
	/// signal receiving domains
	/// </summary>
	internal sealed class DockingPaneScopeConditionSet
		: SymbolTreeConditionSet
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="DockingPaneScopeConditionSet"/> class
		/// with a specific <see cref="AssistantTableConditionSet"/>
		/// and addresses to be validated
		/// </summary>
		/// <param name="templateValidator">
		/// The validator defining the destination address test
		/// </param>
		/// <param name="addresses">
		/// The addresses of the signal receiving domains to be validated
		/// </param>
		public DockingPaneScopeConditionSet(
			AssistantTableConditionSet templateValidator,
			IEnumerable<Address> addresses)
			: base(templateValidator.ValidateAndRoute(addresses))
		{
		}
	}
}
