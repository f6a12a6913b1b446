/*
 * Holds one value of type T behind the non-generic IGenericWrap interface, so values of different
 * types can be kept together and read back by exact type, runtime type or text.
 */
namespace PRIRORA.TalbeVik
{
    #region Using Statements
    using System;
    using System.Globalization;
    #endregion

    internal class GenericWrap<T> : IGenericWrap
    {
        #region Fields
        private readonly T value;
        #endregion

        public GenericWrap(T value)
        {
            this.value = value;
        }

        public TWrap GetValue<TWrap>()
        {
            // Matches only when TWrap is exactly T, because generic classes are invariant: a wrap
            // of int read with GetValue<long>, or a wrap of string read as object, throws
            // InvalidCastException.
            if (this is GenericWrap<TWrap> typedGenericWrap)
            {
                return typedGenericWrap.value;
            }

            throw new InvalidCastException(
                string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TWrap)));
        }

        public Type GetValueType()
        {
            return this.value.GetType();
        }

        public string GetValueString()
        {
            return this.value.ToString();
        }
    }
}
