/*
 * Holds two values as an immutable pair, exposed through the actionHost and index properties, and
 * gives the pair value semantics. Two instances are equal when both components match under their
 * types' default equality comparers. The hash code mixes both component hashes, and ToString
 * prints both components.
 */
namespace IOActionManagement
{
    internal sealed class ComponentLoaderDatabaseEditor<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 outputID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 firstLog;

        [System.Diagnostics.DebuggerHidden]
        public ComponentLoaderDatabaseEditor(T0 outputID, T1 firstLog)
        {
            this.outputID = outputID;
            this.firstLog = firstLog;
        }

        public T0 actionHost
        {
            get
            {
                return this.outputID;
            }
        }

        public T1 index
        {
            get
            {
                return this.firstLog;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or an object of another type, so Equals
            // returns false instead of throwing.
            IOActionManagement.ComponentLoaderDatabaseEditor<T0, T1> other = value as IOActionManagement.ComponentLoaderDatabaseEditor<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.outputID, other.outputID) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.firstLog, other.firstLog);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and multiplies by the same constant before adding each
            // component hash, so swapping the two values normally changes the result. The constant
            // product is unchecked so that its overflow wraps instead of failing to compile.
            return ( unchecked ( -146302206 * -1521134295 ) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode ( this.outputID ) ) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode ( this.firstLog );
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null format provider formats both components with the current culture, and the
            // doubled braces print as literal braces.
            return string.Format(( System.IFormatProvider ) null, "{{ actionHost = {0}, index = {1} }}", new object[2]{ (object) this.outputID, (object) this.firstLog });
        }
    }
}
