/*
 * Gives subclasses an implementation of both IAccessesService members, each of which throws
 * NotSupportedException when called.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	internal abstract class ServiceUserBase<TService> : IAccessesService<TService>
														where TService : class
	{
		protected ServiceUserBase()
		{
		}

		/// <summary>
		/// Explicit implementation, so these members are reachable only through an IAccessesService
		/// reference, not through the class itself.
		/// </summary>
		Boolean IAccessesService<TService>.AccessService(Action<TService>		action) => throw new NotSupportedException();
		TResult IAccessesService<TService>.AccessService<TResult>(Func<TService, TResult>		func) => throw new NotSupportedException();
	}
}
