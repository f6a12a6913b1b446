/*
 * Resolves each regularity that a specifier lists to the address of its sub-host.
 */
namespace RehearseMode
{
	using System;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.RehearseMode;

	static class RehearsalPathsExtensions
	{
		public static Address[] GetSubHostAddresses(this ISpecifiesRehearsalPaths specifier)
		{
			try 
			{
				// ToArray forces evaluation inside the try, so a regularity that maps to no
				// sub-host raises NullReferenceException here, which is traced as an error and
				// rethrown.
				return specifier.Regularities.Select(specifier.GetSubHostMappedToRegularity)
					.Select (delegate (SubHost subHost)
					{
						return subHost.Address;
					}).ToArray<Address>();
			} 
			catch (NullReferenceException)
			{
				RehearsalEnvironment.Trace.TraceEvent (System.Diagnostics.TraceEventType.Error,
				                                 0,
				                                 "Client specifies a regularity that it cannot convert to a sub-host");
				throw;
			}
		}
	}
}
