/*
 * Immutable pair of a device and its configs with value equality, so two instances holding equal
 * components compare and hash alike.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class IconDictionary<T0, T1>
    {
        public IconDictionary(T0 device, T1 configs)
        {
            this.device = device;
            this.configs = configs;
        }

        public T0 device { get; }
        public T1 configs { get; }

        public override bool Equals(object value)
        {
            // The class is sealed, so the as cast succeeds only for this same closed generic type.
            // Null components are compared through the default comparers.
            var other = value as IconDictionary<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(device, other.device)
                && EqualityComparer<T1>.Default.Equals(configs, other.configs);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (-2132329431 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(device)) * -1521134295
                    + EqualityComparer<T1>.Default.GetHashCode(configs);
            }
        }

        public override string ToString()
        {
            // The doubled braces print as literal braces, and a null component formats as empty
            // text.
            return string.Format(null, "{{ device = {0}, configs = {1} }}", device?.ToString(), configs?.ToString());
        }
    }
}
