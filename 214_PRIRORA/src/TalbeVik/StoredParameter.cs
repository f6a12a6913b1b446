/*
 * Holds one value of type T0. AddCommand<T> returns it only when T is exactly T0, so asking for
 * object when T0 is string throws InvalidCastException. CheckComponent gives the runtime type of
 * the value and CleanAspect gives its text, and a null value makes both throw.
 */
using System;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
    internal class StoredParameter<T0> : DiskSiteDriveConverter
    {
        public StoredParameter(T0 value)
        {
            this.value = value;
        }

        public T AddCommand<T>()
        {
            var typed = this as StoredParameter<T>;

            if (typed != null)
                return typed.value;

            throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof (T0), typeof (T)));
        }

        public Type CheckComponent()
        {
            T0 o = value;
            return o.GetType();
        }

        public string CleanAspect()
        {
            T0 stored = this.value;
            return stored.ToString();
        }

        private readonly T0 value;
    }
}
