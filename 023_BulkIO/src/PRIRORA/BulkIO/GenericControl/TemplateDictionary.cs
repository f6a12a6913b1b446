/*
 * Holds an immutable pair of a port range and a new name, compared by value. Equals and
 * GetHashCode both use only these two fields, so equal pairs always hash alike and can act as
 * keys. It uses a different hash seed from the port-and-name pair.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FunctionChoices;
using PRIRORA.NetworkTypes.Strings;
using PRIRORA.AssignerLib;

namespace PRIRORA.BulkIO.GenericControl
{
    internal sealed class TemplateDictionary<T, T1>
    {
        public override bool Equals(object value)
        {
            // Null, other types and other type arguments all fail the as cast and so compare
            // unequal.
            TemplateDictionary<T, T1> other = value as TemplateDictionary<T, T1>;

            return other != null &&
                EqualityComparer<T>.Default.Equals(this.portRangeValue, other.portRangeValue) && 
                EqualityComparer<T1>.Default.Equals(this.newNameValue, other.newNameValue);
        }

        public override int GetHashCode()
        {
            // The seed is multiplied and each field hash added in turn; arithmetic overflow wraps,
            // and a null field adds 0 to the sum.
            var hashCode = -617921513;
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(portRangeValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(newNameValue);
            return hashCode;
        }

        public override string ToString()
        {
            // Braces are doubled to print literally, for example "{ portRange = R, newName = N }".
            return $"{{ portRange = {this.portRange}, newName = {this.newName} }}";
        }

        public TemplateDictionary(T portRange, T1 newName)
        {
            this.portRangeValue = portRange;
            this.newNameValue = newName;
        }

		/// <summary>
		/// Hidden from the debugger so its views show the portRange and newName properties instead
		/// of these fields.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T portRangeValue;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 newNameValue;

        public T portRange
        {
            get
            {
                return this.portRangeValue;
            }
        }

        public T1 newName
        {
            get
            {
                return this.newNameValue;
            }
        }
    }
} // namespace PRIRORA.BulkIO.GenericControl
