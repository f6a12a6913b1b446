/*
 * Holds an immutable pair of values with value equality. Two instances are equal only when both
 * fields match under their types' default comparers, the hash code is built from the same two
 * fields, and ToString prints both.
 */
using System.Collections.Generic;

namespace PRIRORA.BulkIO.GenericControl
{
    internal sealed class IconContext<TPortRange, TNewName>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TPortRange portRangeField;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TNewName newNameField;

        [System.Diagnostics.DebuggerHidden]
        public IconContext(TPortRange portRange, TNewName newName)
        {
            this.portRangeField = portRange;
            this.newNameField = newName;
        }

        public TPortRange portRange { get { return portRangeField; } }

        public TNewName newName { get { return newNameField; } }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            IconContext<TPortRange, TNewName> that = value as IconContext<TPortRange, TNewName>;
            // An object of any other type, including another closed generic form, gives null from
            // the as cast and so compares unequal; two null fields of the same type count as
            // equal.
            return (that != null) && EqualityComparer<TPortRange>.Default.Equals(this.portRangeField, that.portRangeField) && EqualityComparer<TNewName>.Default.Equals(this.newNameField, that.newNameField);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash starts from a fixed seed and then, for each field in turn, multiplies by
            // the same constant and adds that field's hash, so swapping the two values usually
            // changes the result.
            return (unchecked(-617921513 * -1521134295) + EqualityComparer<TPortRange>.Default.GetHashCode(portRangeField)) * -1521134295 + EqualityComparer<TNewName>.Default.GetHashCode(newNameField);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, and a null field prints as empty text, so a
            // port range of 3 with a null name gives "{ portRange = 3, newName =  }".
            return string.Format(null, "{{ portRange = {0}, newName = {1} }}", new object[] { portRangeField?.ToString(), newNameField?.ToString() });
        }
    }
}
