/*
 * An immutable pair of a header and a value-strings object with value equality. Two instances are
 * equal when both fields match under their default comparers. The hash mixes both fields in order,
 * and ToString prints both. Instances work as dictionary keys only while the wrapped values stay
 * unchanged.
 */
namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;
    using System.Text;

    internal sealed class ComponentEventArgs<T0, T1>
    {
        public ComponentEventArgs(T0 header, T1 valueStrings)
        {
            this.header = header;
            this.valueStrings = valueStrings;
        }

        public T0 header { get; }

        public T1 valueStrings { get; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ header = ");
            // Casting to object selects Append(object), so a null field appends nothing instead of
            // throwing.
            builder.Append((object)header);
            builder.Append(", valueStrings = ");
            builder.Append((object)valueStrings);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            // A null argument or an object of another type gives null here, so Equals returns
            // false.
            ComponentEventArgs<T0, T1> other = value as ComponentEventArgs<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(header, other.header)
                && EqualityComparer<T1>.Default.Equals(valueStrings, other.valueStrings);
        }

        public override int GetHashCode()
        {
            int hash = -290395984;
            // Each field's hash is folded in by multiply-then-add, so the result depends on field
            // order as well as values.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(header);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(valueStrings);
            return hash;
        }
    }
}
