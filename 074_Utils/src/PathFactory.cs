/*
 * Runs caller code against a TTarget: the Action form reports a bool, the Func form returns its
 * result.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public interface PathFactory<out TTarget>
    where TTarget : class
    {
        bool ReplaceCondition(Action<TTarget> action);

        TResult ReplaceCondition<TResult>(Func<TTarget, TResult> function);
    }
}
