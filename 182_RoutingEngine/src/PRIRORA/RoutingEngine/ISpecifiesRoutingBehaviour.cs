using PRIRORA.SolraLor;
// ReSharper disable FormatStringProblem

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
	/// <remarks>
	///     Usage note:  Implementers of this interface take precedence over the <see cref="DefaultRouteSolver" /> since the
	///     expected usage is that we are
	///     modifying the default routing algorithm based on rules implemented in the classes derived from
	///     <see cref="ISpecifiesRoutingBehaviour" />. If no extensions are found
	///     modifying the algorithm then the default solver simply runs its own procedure to find a route between the addresses
	///     specified.
	/// </remarks>
	public interface ISpecifiesRoutingBehaviour
	{
		/// <summary>
		/// Gets the routing behaviour for communications from the <paramref name="sourceAddress"/> to the <paramref name="destAddress"/>.
		/// </summary>
		/// <param name="sourceAddress">Address source of the communication.</param>
		/// <param name="destAddress">Address destined for the communication.</param>
		/// <returns>The specified <see cref="RoutingBehaviour"/> that the network engine should apply for the communication.</returns>
		RoutingBehaviour GetRoutingBehaviour(Address sourceAddress, SolraLor.Address destAddress);
	}
}
