/*
 * Wraps a value behind a non-generic interface, so callers can get its runtime type and string
 * form and read it back as a typed value.
 */
using System;

namespace PRIRORA.TalbeVik
{
    #region interface IObjHolder

    internal interface IObjHolder
    {
        /// <summary>
        /// Cast object to type T.
        /// Throw if cast fails.
        /// </summary>
        T Cast<T>();

        Type GetObjType();

        string GetObjString();
    }

    #endregion

    #region class TypedObjHolder<T0>

    internal class TypedObjHolder<T0> :
        IObjHolder
    {
        public TypedObjHolder(T0 obj)
        {
            this.obj = obj;
        }

        /// <summary>
        /// Generic classes are invariant, so this succeeds only when T is exactly T0: a holder of
        /// string throws on Cast&lt;object&gt;().
        /// </summary>
        public T Cast<T>()
        {
            TypedObjHolder<T> baseCastObj = this as TypedObjHolder<T>;
            if (baseCastObj != null) return baseCastObj.obj;

            throw new InvalidCastException(string.Format("Cannot cast from type {0} to {1}", typeof(T0), typeof(T)));
        }

        /// <summary>
        /// Returns the stored value's runtime type, which may be a subtype of T0; a null value
        /// throws NullReferenceException here and in GetObjString.
        /// </summary>
        public Type GetObjType()
        {
            T0 returnValue = obj;
            return returnValue.GetType();
        }

        public string GetObjString()
        {
            T0 returnValue = obj;
            return returnValue.ToString();
        }

        private readonly T0 obj;
    }

    #endregion

}
