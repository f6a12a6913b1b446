/*
 * Immutable generic pair of a port range and a port, with value equality, hashing and a text form,
 * each built from both members.
 */
namespace BulkIO
{
    internal sealed class BookmarkResolver<TPortRange, TPort>
    {
        public TPortRange portRange
        {
            get
            {
                return this.portRangeValue;
            }
        }

        public TPort port
        {
            get
            {
                return this.portValue;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TPortRange portRangeValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TPort portValue;

        [System.Diagnostics.DebuggerHidden]
        public BookmarkResolver(TPortRange portRange, TPort port)
        {
            this.portRangeValue = portRange;
            this.portValue = port;
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            BookmarkResolver<TPortRange, TPort> other = value as BookmarkResolver<TPortRange, TPort>;
            // Equal only to another instance of the same closed generic type whose two members
            // both match under the default equality comparers, so null or any other type gives
            // false.
            return other != null && System.Collections.Generic.EqualityComparer<TPortRange>.Default.Equals(this.portRangeValue, other.portRangeValue) && System.Collections.Generic.EqualityComparer<TPort>.Default.Equals(this.portValue, other.portValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and multiplies and adds in each member's default hash in
            // turn, so the same values in swapped roles usually hash differently; a null member
            // contributes 0.
            return (unchecked(-814176117 * -1521134295) + System.Collections.Generic.EqualityComparer<TPortRange>.Default.GetHashCode(this.portRangeValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TPort>.Default.GetHashCode(this.portValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null member becomes a null string, which string.Format renders as empty, so a null
            // range with port 5 gives "{ portRange = , port = 5 }"; the doubled braces print as
            // literal braces.
            string portRangeText = this.portRangeValue != null ? this.portRangeValue.ToString() : null;
            string portText = this.portValue != null ? this.portValue.ToString() : null;
            return string.Format((System.IFormatProvider)null, "{{ portRange = {0}, port = {1} }}", new object[] { portRangeText, portText });
        }
    }
}
