/*
 * Holds one value of type T behind ITypedValue; AsChild succeeds only when TChild is exactly T,
 * since generic classes are invariant, so a TypedValue<int> asked for long throws
 * InvalidCastException.
 */
using System;

namespace PRIRORA.TalbeVik
{

    class TypedValue<T> : ITypedValue
    {
        private readonly T value;

        public TypedValue(T value)
        {
            this.value = value;
        }

        public TChild AsChild<TChild>()
        {
            var cast = this as TypedValue<TChild>;
            if (cast != null)
            {
                return cast.value;
            }

            throw new InvalidCastException($"Cannot cast from type {typeof(T)} to {typeof(TChild)}");
        }

        public Type GetActualType()
        {
            // A null value makes GetType throw NullReferenceException, and ToString in
            // ToNiceString does the same.
            return value.GetType();
        }

        public string ToNiceString()
        {
            return this.value.ToString();
        }
    }
}
