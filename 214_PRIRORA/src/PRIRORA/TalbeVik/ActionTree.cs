/*
 * Holds one value of type T and gives it back as T itself, as its runtime type, or as text.
 */
using System;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
    internal class ActionTree<T> : IDynamicStringConvertible
    {
        private readonly T _val;

        public ActionTree(T value)
        {
            _val = value;
        }

        public TResult Convert<TResult>()
        {
            // The cast succeeds only when TResult is exactly T, so ActionTree<int>.Convert<long>()
            // throws rather than widening.
            var tree = this as ActionTree<TResult>;
            if (tree != null) return tree._val;
            throw new InvalidCastException(
                String.Format(
                    CultureInfo.InvariantCulture,
                    "Cannot cast from type {0} to {1}", typeof(T), typeof(TResult)));
        }

        public Type GetValueType()
        {
            return _val.GetType();
        }

        public string AsString()
        {
            return _val.ToString();
        }
    }
}
