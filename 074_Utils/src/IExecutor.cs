/*
 * A covariant interface whose Execute overloads run an action or function on T.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public interface IExecutor<out T>
        where T : class
    {
        bool Execute(Action<T> action);
        TResult Execute<TResult>(Func<T, TResult> func);
    }
}
