/*
 * Immutable pair of a destination value and a parameter-control provider, with value equality and
 * hashing. ShowParameterControl builds these from registry entries and filters them on DestString.
 */
using System.Collections.Generic;

namespace ConsoleIO
{
    internal sealed class PluginContext<T0, T1>
    {
        public T0 DestString { get; }
        public T1 ParameterControlProvider { get; }

        public PluginContext(T0 destString, T1 parameterControlProvider)
        {
            DestString = destString;
            ParameterControlProvider = parameterControlProvider;
        }

        public override bool Equals(object value)
        {
            // Equal only to another PluginContext of the same type arguments whose destination and
            // provider both compare equal under the default comparers.
            var other = value as PluginContext<T0, T1>;
            return other != null
                   && EqualityComparer<T0>.Default.Equals(DestString, other.DestString)
                   && EqualityComparer<T1>.Default.Equals(ParameterControlProvider, other.ParameterControlProvider);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Same scheme as ImageHelper with a different seed: unchecked arithmetic wraps on
                // overflow, and null members contribute 0.
                return (-746894062 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(DestString)) * -1521134295
                       + EqualityComparer<T1>.Default.GetHashCode(ParameterControlProvider);
            }
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces, and null members appear as empty text.
            return string.Format(null, "{{ DestString = {0}, ParameterControlProvider = {1} }}",
                DestString?.ToString(), ParameterControlProvider?.ToString());
        }
    }
}
