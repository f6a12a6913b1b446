/*
 * An immutable pair of an Io and the name to give it. BitmapInfoRegistryTree's zipper produces one
 * for each I/O and name before InsertPane copies the name onto the I/O.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace PRIRORA.LocalIO
{
    internal sealed class XmlFileInfoRegistryTree<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public XmlFileInfoRegistryTree(T0 io, T1 name)
        {
            this.ioValue = io;
            this.nameValue = name;
        }

        public T0 io {
            get { return ioValue; }
        }
        public T1 name {
            get { return nameValue; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 ioValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;
        [System.Diagnostics.DebuggerHidden]
        public override String ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ io = ");
            // Append with a null value adds nothing, so a missing I/O leaves its slot blank.
            builder.Append(this.ioValue);
            builder.Append(", name = ");
            builder.Append(this.nameValue);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override Boolean Equals(Object value) {
            var other = value as XmlFileInfoRegistryTree<T0, T1>;
            // Equality needs the same pair type and type arguments, and both values equal under
            // the default comparers, so the I/O is compared however its type defines equality.
            return (other != null) &&
                   EqualityComparer<T0>.Default.Equals(this.ioValue, other.ioValue) &&
                   EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override Int32 GetHashCode() {
            var hash = -1253291463;
            // The io hash goes in first and the name hash second, each after the total is
            // multiplied by the same constant. Overflow wraps silently in the default unchecked
            // context, and null values add 0.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(this.ioValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(this.nameValue);
            return hash;
        }
    }
}
