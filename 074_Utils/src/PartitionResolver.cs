/*
 * Abstract base whose explicit PathFactory<T> ReplaceCondition implementations, for an action and
 * for a function, both throw NotSupportedException.
 */
using System;

namespace PRIRORA.UtilsLib
{
	internal abstract class PartitionResolver<T> : PathFactory<T> where T : class
	{
		bool PathFactory<T>.ReplaceCondition(Action<T> actionHandler)
		{
			throw new NotSupportedException();
		}

		TResult PathFactory<T>.ReplaceCondition<TResult>(Func<T, TResult> actionHandler)
		{
			throw new NotSupportedException();
		}
	}
}
