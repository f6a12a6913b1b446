/*
 * Explicitly implements both AccessService overloads of IAccessesService<TService> so that each
 * throws NotSupportedException instead of invoking the given delegate.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	abstract class PluginSiteActivityService<TService> : IAccessesService<TService> where TService : class
	{
		bool IAccessesService<TService>.AccessService( Action<TService> action )
		{
			throw new NotSupportedException();
		}

		T IAccessesService<TService>.AccessService<T>( Func<TService, T> func )
		{
			throw new NotSupportedException();
		}
	}
}
