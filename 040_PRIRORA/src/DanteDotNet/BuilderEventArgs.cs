/*
 * Immutable generic pair of a resource and a network id with value equality, so two instances
 * built from equal parts compare equal and hash alike.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
    internal sealed class BuilderEventArgs<T0,T1>
    {
        /// <summary>
        /// Hidden from debugger views; the public properties show the same values.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 m_resource;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 m_networkId;

        public T0 resource{
            get{ return this.m_resource;}
        }

        public T1 networkId {
            get { return this.m_networkId; }
        }
        [System.Diagnostics.DebuggerHidden]
        public BuilderEventArgs(T0 resource, T1 networkId)
        {
            this.m_resource = resource;
            this.m_networkId = networkId;
        }

        [System.Diagnostics.DebuggerHidden]
        public override Boolean Equals(Object value) {
            // The as cast makes null, or any other type including another generic instantiation,
            // compare unequal.
            var that = value as BuilderEventArgs<T0, T1>;
            return that != null
                && EqualityComparer<T0>.Default.Equals(this.m_resource, that.m_resource)
                && EqualityComparer<T1>.Default.Equals(this.m_networkId, that.m_networkId);
        }

        [System.Diagnostics.DebuggerHidden]
        public override Int32 GetHashCode() {
            // unchecked lets the multiply-and-add hash wrap on overflow instead of throwing in a
            // checked build.
            unchecked {
                return (-1702389613 * -1521134295
                    + EqualityComparer<T0>.Default.GetHashCode(this.m_resource)) * -1521134295
                    + EqualityComparer<T1>.Default.GetHashCode(this.m_networkId);
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override String ToString() {
            // Doubled braces are literal, so a resource of 5 and an id of 2 give "{ resource = 5,
            // networkId = 2 }".
            return $"{{ {nameof(this.resource)} = {this.resource}, {nameof(this.networkId)} = {this.networkId} }}";
        }
    }
}
