using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// A pair of addresses, which can be converted to a route name.
	/// </summary>
	class AddressPair
	{
		private readonly Address fromAddress;
		private readonly Address toAddress;
		private readonly IGeneratesRouteName routeNameGenerator;

		/// <summary>
		/// Contructor.
		/// </summary>
		/// <param name="fromAddress"><see cref="Address"/> at FromID end.</param>
		/// <param name="toAddress"><see cref="Address"/> at ToID end.</param>
		public AddressPair(Address fromAddress, Address toAddress)
		{
			this.fromAddress = fromAddress;
			this.toAddress = toAddress;
			// The generator is captured at construction, so a later provider change does not
			// affect existing pairs.
			routeNameGenerator = RouteNameGeneratorProvider.Instance.RouteNameGenerator;
		}

		/// <summary>
		/// Returns the route name generated for the pair of addresses.
		/// </summary>
		/// <returns>A string which encodes both addresses.</returns>
		public override string ToString()
		{
			// The route name is generated on each call rather than cached.
			return routeNameGenerator.GenerateRouteName(fromAddress, toAddress);
		}
	}
}
