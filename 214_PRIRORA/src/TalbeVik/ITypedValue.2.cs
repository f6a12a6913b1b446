using System;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// A value whose type is known only at runtime.
    /// </summary>
    internal interface ITypedValue
    {
        /// <summary>
        /// Returns the wrapped value as the requested type.  Throws an
        /// InvalidCastException if the value was not wrapped as that type.
        /// </summary>
        TResult As<TResult>();

        /// <summary>
        /// Runtime type of the wrapped value.
        /// </summary>
        Type GetValueType();

        /// <summary>
        /// Text form of the wrapped value, from its own ToString.
        /// </summary>
        string GetValueString();
    }
}
