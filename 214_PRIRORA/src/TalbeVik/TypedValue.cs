/*
 * Wraps a value of compile-time type T so it can be held as an ITypedValue and read back by a
 * caller that names the type.
 */
using System;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
    internal class TypedValue<T> : ITypedValue
    {
        private readonly T value;

        public TypedValue(T value)
        {
            this.value = value;
        }

        public TResult As<TResult>()
        {
            // The cast succeeds only when TResult is exactly T, because TypedValue<string> is not
            // a TypedValue<object>; asking for a base type or interface throws.
            var typedValue = (object) this as TypedValue<TResult>;
            if (typedValue != null)
                return typedValue.value;
            throw new InvalidCastException(String.Format(CultureInfo.InvariantCulture,
                "Cannot cast from type {0} to {1}", typeof(T),
                typeof(TResult)));
        }

        public Type GetValueType()
        {
            return value.GetType();
        }

        public string GetValueString()
        {
            return value.ToString();
        }
    }
}
