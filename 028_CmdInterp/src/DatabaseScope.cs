/*
 * An immutable triple of header, value strings and width with value equality. Instances are equal
 * only when all three fields match under their default comparers. They are hashed field by field
 * in declaration order and printed as a brace-delimited list. Fields cannot change after
 * construction, so a stored hash stays valid while the wrapped objects are unchanged.
 */
namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;
    using System.Text;

    internal sealed class DatabaseScope<T0, T1, T2>
    {
        /// <summary>
        /// Arguments are stored as given. A null reference-type argument is accepted and compares
        /// equal to another null.
        /// </summary>
        public DatabaseScope(T0 header, T1 valueStrings, T2 width)
        {
            this.header = header;
            this.valueStrings = valueStrings;
            this.width = width;
        }

        public T0 header { get; }

        public T1 valueStrings { get; }

        public T2 width { get; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ header = ");
            builder.Append((object)header);
            builder.Append(", valueStrings = ");
            builder.Append((object)valueStrings);
            builder.Append(", width = ");
            builder.Append((object)width);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            DatabaseScope<T0, T1, T2> other = value as DatabaseScope<T0, T1, T2>;
            // The comparisons short-circuit from left to right, so a header mismatch skips the
            // valueStrings and width checks.
            return other != null
                && EqualityComparer<T0>.Default.Equals(header, other.header)
                && EqualityComparer<T1>.Default.Equals(valueStrings, other.valueStrings)
                && EqualityComparer<T2>.Default.Equals(width, other.width);
        }

        public override int GetHashCode()
        {
            int hash = -1970992492;
            // Because each step multiplies the running hash before adding, instances that share
            // field values in different positions usually hash differently.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(header);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(valueStrings);
            hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(width);
            return hash;
        }
    }
}
