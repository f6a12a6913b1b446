/*
 * Five sealed generic pair types, each holding two read-only values set once in the constructor.
 * All five behave the same way: value equality through EqualityComparer<T>.Default on both values,
 * a hash mixed from both values with a per-type seed, and a ToString of the form "{ Name = first,
 * Name = second }". They differ only in their property names, their ToString labels and their
 * seed. Two instances are equal only when both are the same closed type and both values match.
 */
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Pairs a value exposed as Route with one exposed as Result.
    /// </summary>
    internal sealed class TextFileSetDatabaseEditor<T0, T1>
    {
        /// <summary>
        /// Hidden from debugger variable windows; the values are seen through the properties
        /// instead.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [global::System.Diagnostics.DebuggerHidden]
        public TextFileSetDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 Route
        {
            get
            {
                return first;
            }
        }

        public T1 Result
        {
            get
            {
                return second;
            }
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            TextFileSetDatabaseEditor<T0, T1> other = value as TextFileSetDatabaseEditor<T0, T1>;
            // The as cast yields null for null, for any other type, and for a pair with other type
            // arguments, so all of those compare unequal. The default comparers treat two null
            // values as equal.
            return ((other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Computes (seed * K + hash(first)) * K + hash(second) with K = -1521134295. The
            // constant product is marked unchecked because it overflows int at compile time, while
            // the rest runs in the project's overflow context. Swapping the two values generally
            // changes the hash. Equal pairs hash the same because the same comparers are used as
            // in Equals.
            return ((unchecked(-1713756704 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, and a null value prints as empty text. So a
            // route whose text is r, paired with a null Result, gives "{ Route = r, Result =  }".
            return string.Format((global::System.IFormatProvider)null, "{{ Route = {0}, Result = {1} }}", new object[] { this.first?.ToString(), this.second?.ToString() });
        }
    }

    /// <summary>
    /// Same pattern as TextFileSetDatabaseEditor, with properties destLeg and sourceLegs printed
    /// under those labels.
    /// </summary>
    internal sealed class WindowDesignerDatabaseEditor<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [global::System.Diagnostics.DebuggerHidden]
        public WindowDesignerDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 destLeg
        {
            get
            {
                return first;
            }
        }

        public T1 sourceLegs
        {
            get
            {
                return second;
            }
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            WindowDesignerDatabaseEditor<T0, T1> other = value as WindowDesignerDatabaseEditor<T0, T1>;
            // Equal only to another WindowDesignerDatabaseEditor with the same type arguments and
            // matching values.
            return ((other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Same mixing as the other pairs, with this type's own seed.
            return ((unchecked(-88786782 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            return string.Format((global::System.IFormatProvider)null, "{{ destLeg = {0}, sourceLegs = {1} }}", new object[] { this.first?.ToString(), this.second?.ToString() });
        }
    }

    /// <summary>
    /// Same pattern, with properties objectToAssign and terminalSlotNumber.
    /// </summary>
    internal sealed class ReferenceSettingsDatabaseEditor<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [global::System.Diagnostics.DebuggerHidden]
        public ReferenceSettingsDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 objectToAssign
        {
            get
            {
                return first;
            }
        }

        public T1 terminalSlotNumber
        {
            get
            {
                return second;
            }
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ReferenceSettingsDatabaseEditor<T0, T1> other = value as ReferenceSettingsDatabaseEditor<T0, T1>;
            return ((other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(1119516480 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null terminalSlotNumber prints as empty text after "terminalSlotNumber = ".
            return string.Format((global::System.IFormatProvider)null, "{{ objectToAssign = {0}, terminalSlotNumber = {1} }}", new object[] { this.first?.ToString(), this.second?.ToString() });
        }
    }

    /// <summary>
    /// Same pattern, with properties route and sourceAddress.
    /// </summary>
    internal sealed class PathSetDatabaseEditor<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [global::System.Diagnostics.DebuggerHidden]
        public PathSetDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 route
        {
            get
            {
                return first;
            }
        }

        public T1 sourceAddress
        {
            get
            {
                return second;
            }
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            PathSetDatabaseEditor<T0, T1> other = value as PathSetDatabaseEditor<T0, T1>;
            // Pairs holding the same route and source address compare equal and hash alike, so
            // they collapse to one entry in a HashSet or Dictionary keyed on them.
            return ((other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-1770956012 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            return string.Format((global::System.IFormatProvider)null, "{{ route = {0}, sourceAddress = {1} }}", new object[] { this.first?.ToString(), this.second?.ToString() });
        }
    }

    /// <summary>
    /// Same pattern, with properties TransparentIdentifier0 and destAddress.
    /// </summary>
    internal sealed class PluginResolverDatabaseEditor<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [global::System.Diagnostics.DebuggerHidden]
        public PluginResolverDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 TransparentIdentifier0
        {
            get
            {
                return first;
            }
        }

        public T1 destAddress
        {
            get
            {
                return second;
            }
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            PluginResolverDatabaseEditor<T0, T1> other = value as PluginResolverDatabaseEditor<T0, T1>;
            return ((other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-678130487 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // The first value is printed under the label written in this format string,
            // "<>h__TransparentIdentifier0", which is not the property name.
            return string.Format((global::System.IFormatProvider)null, "{{ <>h__TransparentIdentifier0 = {0}, destAddress = {1} }}", new object[] { this.first?.ToString(), this.second?.ToString() });
        }
    }
}
