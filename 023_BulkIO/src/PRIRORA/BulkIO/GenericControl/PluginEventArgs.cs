/*
 * Stores a port and a name as one immutable value with structural equality. Equals and GetHashCode
 * both depend only on these two fields through their default comparers, so instances can serve as
 * dictionary keys or be compared in tests.
 */
using System.Collections.Generic;

namespace PRIRORA.BulkIO.GenericControl
{
    internal sealed class PluginEventArgs<TValue, TFuncName>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly TValue portField;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly TFuncName nameField;

        [System.Diagnostics.DebuggerHidden]
        public PluginEventArgs(TValue port, TFuncName name)
        {
            // Both fields are set only here and never change afterwards, which keeps the hash code
            // stable for the life of the instance.
            this.portField = port; this.nameField = name;
        }

        public TValue port => portField;
        public TFuncName name => nameField;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            PluginEventArgs<TValue, TFuncName> other = value as PluginEventArgs<TValue, TFuncName>;
            // Only an instance of exactly this closed generic type can be equal; the default
            // comparers treat two nulls as equal.
            return other != null && System.Collections.Generic.EqualityComparer<TValue>.Default.Equals(portField, other.portField) && System.Collections.Generic.EqualityComparer<TFuncName>.Default.Equals(nameField, other.nameField);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the one in other pair types, but the combine step of multiply
            // by the constant, then add the field hash, is the same for both fields.
            return (unchecked(-1629290530 * -1521134295) + System.Collections.Generic.EqualityComparer<TValue>.Default.GetHashCode(portField)) * -1521134295 + System.Collections.Generic.EqualityComparer<TFuncName>.Default.GetHashCode(nameField);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null fields print as empty text, for example "{ port = 5, name =  }".
            return string.Format(null, "{{ port = {0}, name = {1} }}", new object[] { portField?.ToString(), nameField?.ToString() });
        }
    }
}
