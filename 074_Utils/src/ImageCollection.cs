/*
 * Covariant contract over reference type T whose two ClearLine overloads take a callback receiving
 * T, returning Boolean or TResult.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public interface ImageCollection<out T> where T : class
    {
        Boolean ClearLine(Action<T> action);

        TResult ClearLine<TResult>(Func<T, TResult> func);
    }
}
