/*
 * Wraps one value of type T behind IValueHolder, so values of different types can be kept together
 * and read back by type or as text.
 */
using System;
using System.Linq;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
    class ValueHolder<T> : IValueHolder
    {
        readonly T value;

        public ValueHolder(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// Succeeds only when TValue is exactly T. A ValueHolder&lt;int&gt; asked for long or
        /// object throws InvalidCastException, because the type test is on this holder's own
        /// generic type.
        /// </summary>
        public TValue GetValue<TValue>()
        {
            if (this is ValueHolder<TValue> holder)
            {
                return holder.value;
            }
            else
            {
                throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture,
                    "Cannot cast from type {0} to {1}",
                    typeof(T), typeof(TValue)));
            }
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
