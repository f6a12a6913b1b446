/*
 * Immutable pair of a tag value and an i value that compares equal when both parts match, gives a
 * hash built from both and prints them in braces.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class QueueServiceDatabaseEditor<T0, T1>
    {
        readonly T0 first;
        readonly T1 second;

        public QueueServiceDatabaseEditor(T0 first, T1 second)
        {
            this.first= first;
            this.second= second;
        }

        public T0 tag => first;

        public T1 i => second;

        public override Boolean Equals(Object value)
        {
            // Anything that is not this exact generic pair type turns into null here, so the
            // result is false.
            QueueServiceDatabaseEditor<T0, T1> other= value as QueueServiceDatabaseEditor<T0, T1>;
            return other is not null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        public override Int32 GetHashCode()
        {
            // The constant seed product overflows Int32, which needs unchecked to compile; both
            // parts' default hashes are mixed in by multiply-and-add.
            return (unchecked(1202560841 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
        }

        public override String ToString()
        {
            // Doubled braces are literal braces, and a null part shows as empty text, e.g. "{ tag
            // = x, i =  }".
            return String.Format("{{ tag = {0}, i = {1} }}", first?.ToString(), second?.ToString());
        }
    }
}
