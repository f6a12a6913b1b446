using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Immutable pair of deviceParamIdAndParamDriver and renraTroParamIdAttribute with value
    /// equality, hashing and a readable text form, usable as a composite key in lookups and
    /// grouping.
    /// </summary>
    internal sealed class SelectionConverterMethodTree<T0, T1>
    {
        public T0 deviceParamIdAndParamDriver { get; }
        public T1 renraTroParamIdAttribute { get; }

        public SelectionConverterMethodTree(T0 deviceParamIdAndParamDriver, T1 renraTroParamIdAttribute)
        {
            this.deviceParamIdAndParamDriver = deviceParamIdAndParamDriver;
            this.renraTroParamIdAttribute = renraTroParamIdAttribute;
        }

        public override bool Equals(object value)
        {
            // A ProjectMethodTree with equal members still compares unequal, because the pattern
            // requires this exact generic type.
            return value is SelectionConverterMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(deviceParamIdAndParamDriver, t.deviceParamIdAndParamDriver) &&
                   EqualityComparer<T1>.Default.Equals(renraTroParamIdAttribute, t.renraTroParamIdAttribute);
        }

        public override int GetHashCode()
        {
            return ((unchecked(-1814385066 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(deviceParamIdAndParamDriver)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(renraTroParamIdAttribute);
        }

        public override string ToString()
        {
            // For members "a" and null the output is { deviceParamIdAndParamDriver = a,
            // renraTroParamIdAttribute = }.
            return string.Format("{{ deviceParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", deviceParamIdAndParamDriver?.ToString(), renraTroParamIdAttribute?.ToString());
        }
    }
}
