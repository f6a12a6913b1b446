using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// A derived object type that has all members of a contained object but doesn't contribute any.
    /// </summary>
    internal class TypedObject<T> : ITypedObject
    {
        /// <summary>
        /// The contained value.
        /// </summary>
        private readonly T value;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TypedObject(T value)
        {
            // A null value is accepted here but makes GetObjectType and GetObjectString throw
            // later.
            this.value = value;
        }

        /// <summary>
        /// Cast to target type.
        /// </summary>
        public TClass As<TClass>()
        {
            // The pattern match only succeeds when TClass is exactly T, so asking for a base class
            // or interface of T still throws.
            if (this is TypedObject<TClass> typedObject)
            {
                return typedObject.value;
            }

            // Every other type request ends here with an InvalidCastException naming both types.
            throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TClass)));
        }

        /// <summary>
        /// Retrieve the type.
        /// </summary>
        public Type GetObjectType() => this.value.GetType();

        /// <summary>
        /// Convert to a string.
        /// </summary>
        public string GetObjectString() => this.value.ToString();
    }
}
