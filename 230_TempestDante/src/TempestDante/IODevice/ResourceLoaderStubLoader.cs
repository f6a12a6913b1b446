/*
 * Wraps a deviceParamIdAndParamDriver value of type T0 and a renraTroParamIdAttribute value of
 * type T1 into one read-only object. Nothing can change the readonly fields after construction, so
 * a stored instance keeps the same hash for its whole life. Equality checks both components with
 * their type's default comparer, and the hash mixes both component hashes. Equal pairs therefore
 * find each other in dictionaries and sets.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class ResourceLoaderStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 deviceParamIdAndParamDriverValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 renraTroParamIdAttributeValue;

        /// <summary>
        /// No argument is checked, so null or default values are stored as given and later treated
        /// as ordinary component values.
        /// </summary>
        [DebuggerHidden]
        public ResourceLoaderStubLoader(T0 deviceParamIdAndParamDriver, T1 renraTroParamIdAttribute)
        {
            deviceParamIdAndParamDriverValue = deviceParamIdAndParamDriver;
            renraTroParamIdAttributeValue = renraTroParamIdAttribute;
        }

        public T0 deviceParamIdAndParamDriver
        {
            get
            {
                return deviceParamIdAndParamDriverValue;
            }
        }
        public T1 renraTroParamIdAttribute
        {
            get
            {
                return renraTroParamIdAttributeValue;
            }
        }

        /// <summary>
        /// Output looks like "{ deviceParamIdAndParamDriver = a, renraTroParamIdAttribute = b }";
        /// nulls print as empty text.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("{ deviceParamIdAndParamDriver = ");
            builder.Append(deviceParamIdAndParamDriver);
            builder.Append(", renraTroParamIdAttribute = ");
            builder.Append(renraTroParamIdAttribute);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Because the class is sealed, the as-cast matches only this exact instantiation, and
            // equality is symmetric between two such instances.
            var variable = value as ResourceLoaderStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceParamIdAndParamDriver, variable.deviceParamIdAndParamDriver)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(renraTroParamIdAttribute, variable.renraTroParamIdAttribute);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes in the first component's hash, multiplies by -1521134295, then adds the
            // second's. A pair and its swapped counterpart therefore generally hash differently,
            // and null components add 0.
            var hashCode = 1959000263;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceParamIdAndParamDriver);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(renraTroParamIdAttribute);
            return hashCode;
        }
    }
}
