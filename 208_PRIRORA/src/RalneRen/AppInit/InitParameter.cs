/*
 * Wraps one value of type T behind IInitParameter so InitParameters can keep values of mixed types
 * in one dictionary and read them back by type.
 */
using System;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace RalneRen.AppInit
{
    /// <summary>
    ///     Typed holder for a single initialisation parameter value.
    /// </summary>
    internal class InitParameter<T> : IInitParameter
    {
        private readonly T value;

        public InitParameter([NotNull] T value)
        {
            this.value = value;
        }

        public TResult GetValue<TResult>()
        {
            // Succeeds only when TResult is exactly T; a base type or interface throws, so an int
            // stored and read as object fails.
            var typedParameter = this as InitParameter<TResult>;
            if (typedParameter != null)
                return typedParameter.value;

            throw new InvalidCastException("Cannot cast from type " + typeof (T) + " to " + typeof (TResult));
        }

        [NotNull]
        public Type GetValueType()
        {
            T currentValue = value;
            return currentValue.GetType();
        }

        [NotNull]
        public string GetValueString()
        {
            T currentValue = value;
            return currentValue.ToString();
        }
    }
}
