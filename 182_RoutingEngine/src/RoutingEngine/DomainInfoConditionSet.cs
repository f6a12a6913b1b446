using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Stores results of applying tests over collections of addresses identifying
	/// signal emitting domains
	/// </summary>
	internal sealed class DomainInfoConditionSet
		: SymbolTreeConditionSet
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="DomainInfoConditionSet"/> class
		/// with a specific <see cref="StubQueueConditionSet"/>
		/// and addresses to be validated
		/// </summary>
		/// <param name="templateValidator">
		/// The validator defining the source address test
		/// </param>
		/// <param name="addresses">
		/// The addresses of the signal emitting domains to be validated
		/// </param>
		public DomainInfoConditionSet(
			StubQueueConditionSet templateValidator,
			IEnumerable<Address> addresses)
			: base(templateValidator.ValidateAndRoute(addresses))
		{
		}
	}
}
