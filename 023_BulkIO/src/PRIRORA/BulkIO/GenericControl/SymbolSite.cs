/*
 * Holds an immutable pair of a port and a name, with value equality. Equals and GetHashCode read
 * the same two fields, so equal instances hash alike and can serve as dictionary or set keys.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FunctionChoices;
using PRIRORA.NetworkTypes.Strings;
using PRIRORA.AssignerLib;

namespace PRIRORA.BulkIO.GenericControl
{
    internal sealed class SymbolSite<T, T1>
    {
        public override bool Equals(object value)
        {
            // The as cast yields null for null or any other type, including other type arguments,
            // so those compare unequal.
            SymbolSite<T, T1> other = value as SymbolSite<T, T1>;

            return other != null &&
                EqualityComparer<T>.Default.Equals(this.portValue, other.portValue) && 
                EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue);
        }

        public override int GetHashCode()
        {
            // Each field's hash is mixed in by multiplying the running value and adding; overflow
            // wraps, and a null field adds 0.
            var hashCode = -1629290530;
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(portValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(nameValue);
            return hashCode;
        }

        public override string ToString()
        {
            // The doubled braces print literal braces, giving text such as "{ port = A, name = B
            // }".
            return $"{{ port = {this.port}, name = {this.name} }}";
        }

        public SymbolSite(T port, T1 name)
        {
            this.portValue = port;
            this.nameValue = name;
        }

		/// <summary>
		/// The backing fields are hidden in the debugger so that only the port and name properties
		/// show.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T portValue;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;

        public T port
        {
            get
            {
                return this.portValue;
            }
        }

        public T1 name
        {
            get
            {
                return this.nameValue;
            }
        }
    }
} // namespace PRIRORA.BulkIO.GenericControl
