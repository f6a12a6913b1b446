/*
 * Two immutable, sealed generic holders that pair two or three values with value-based equality,
 * hashing and text output. Each stores its values in readonly fields set only by the constructor
 * and exposes them through read-only properties. Equality and hashing compare fields with
 * EqualityComparer<T>.Default, so two instances match when every field matches. Debugger
 * attributes hide the backing fields and skip stepping into these members.
 */
using System.Diagnostics;

namespace PRIRORA.CmdInterp
{
    internal sealed class NetworkHelper<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger's variable view; the header property shows the same value.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)] readonly T0 _key;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)] readonly T1 _value;

        [DebuggerHidden]
        public NetworkHelper (T0 key, T1 value)
        {
            _key = key;
            _value = value;
        }

        public T0 header {[DebuggerHidden] get {return this._key;}}
        public T1 valueStrings {[DebuggerHidden] get {return this._value;}}

        [DebuggerHidden]
        public override bool Equals (object obj)
        {
            // Casting with "as" yields null for null input or another type, which makes the result
            // false rather than throwing.
            NetworkHelper<T0, T1> that = obj as NetworkHelper<T0, T1>;
            return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals (this._key, that._key) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals (this._value, that._value);
        }

        [DebuggerHidden]
        public override int GetHashCode ()
        {
            // Each field is folded in by multiply-and-add, so field order affects the hash;
            // arithmetic wraps on overflow under C#'s default unchecked context.
            int hash = 1713651506;
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode (this._key);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode (this._value);
            return hash;
        }

        [DebuggerHidden]
        public override string ToString ()
        {
            // Doubled braces are literal braces, giving text such as "{ header = a, valueStrings =
            // b }"; a null field formats as empty.
            return string.Format (null, "{{ header = {0}, valueStrings = {1} }}", new object[]{ this._key, this._value });
        }
    }

    internal sealed class ImageProvider<T0, T1, T2>
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)] readonly T0 _key;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)] readonly T1 _value;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)] readonly T2 _index;

        [DebuggerHidden]
        public ImageProvider (T0 key, T1 value, T2 index)
        {
            _key = key;
            _value = value;
            _index = index;
        }

        public T0 header {[DebuggerHidden] get {return this._key;}}
        public T1 valueStrings {[DebuggerHidden] get {return this._value;}}
        public T2 width {[DebuggerHidden] get {return this._index;}}

        [DebuggerHidden]
        public override bool Equals (object obj)
        {
            ImageProvider<T0, T1, T2> that = obj as ImageProvider<T0, T1, T2>;
            // All three fields must match; the instance must also share the exact same generic
            // type arguments.
            return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals (this._key, that._key) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals (this._value, that._value) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals (this._index, that._index);
        }

        [DebuggerHidden]
        public override int GetHashCode ()
        {
            // Uses a different seed from the two-value class, but the same multiplier and
            // combining order.
            int hash = 1762513860;
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode (this._key);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode (this._value);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode (this._index);
            return hash;
        }

        [DebuggerHidden]
        public override string ToString ()
        {
            return string.Format (null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", new object[]{ this._key, this._value, this._index });
        }
    }
}
