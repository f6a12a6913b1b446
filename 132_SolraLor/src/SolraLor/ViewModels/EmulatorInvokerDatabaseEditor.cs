/*
 * Immutable two-value pair with value equality, a combined hash and a readable text form.
 * ImageSetDatabaseEditor uses it to pair a domain's position with the domain before building a
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class EmulatorInvokerDatabaseEditor<T0, T1>
    {
        readonly T0 first;
        readonly T1 second;

        public EmulatorInvokerDatabaseEditor(T0 first, T1 second)
        {
            this.first= first;
            this.second= second;
        }

        public T0 index => first;

        public T1 domain => second;

        public override Boolean Equals(Object value)
        {
            // The as cast gives null for any other type, including a pair with other type
            // arguments, so Equals then returns false.
            EmulatorInvokerDatabaseEditor<T0, T1> other= value as EmulatorInvokerDatabaseEditor<T0, T1>;
            return other is not null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        public override Int32 GetHashCode()
        {
            // The seed product is a constant that overflows Int32, so unchecked is needed for it
            // to compile; both component hashes come from the default comparers.
            return (unchecked(851734302 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
        }

        public override String ToString()
        {
            // Doubled braces print literal braces, and a null component prints as empty text, e.g.
            // "{ index = 3, domain =  }".
            return String.Format("{{ index = {0}, domain = {1} }}", first?.ToString(), second?.ToString());
        }
    }
}
