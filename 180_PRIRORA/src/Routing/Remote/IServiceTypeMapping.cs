/*
 * Pairs an implementation type with the contract type it serves.
 */
using System;

namespace PRIRORA.Routing.Remote
{
	public interface IServiceTypeMapping
	{
		Type ImplementationType { get; }
		Type ContractType { get; }
	}
}
