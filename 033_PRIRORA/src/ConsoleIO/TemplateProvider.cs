/*
 * Immutable generic pair of a DestString value and a ParameterControlProvider value, compared by
 * value. Equality and hashing use the default comparers of both type arguments, which keeps them
 * consistent: pairs that are equal always hash alike, so they work as keys in hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;

namespace ConsoleIO
{
    internal sealed class TemplateProvider<TOne, TTwo>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TOne destString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TTwo parameterControlProvider;

        [DebuggerHidden]
        public TemplateProvider(TOne destString, TTwo parameterControlProvider)
        {
            this.destString = destString;
            this.parameterControlProvider = parameterControlProvider;
        }

        public TOne DestString { get { return destString; } }

        public TTwo ParameterControlProvider { get { return parameterControlProvider; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument, an unrelated type or a pair with other type arguments all fail the
            // as-cast and compare unequal.
            var other = value as TemplateProvider<TOne, TTwo>;
            return other != null
                && EqualityComparer<TOne>.Default.Equals(destString, other.destString)
                && EqualityComparer<TTwo>.Default.Equals(parameterControlProvider, other.parameterControlProvider);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Overflow in the multiply-and-add is allowed to wrap; the fixed order of the two
            // steps means swapping the values usually changes the hash.
            unchecked
            {
                int hash = -746894062;
                hash = hash * -1521134295 + EqualityComparer<TOne>.Default.GetHashCode(destString);
                hash = hash * -1521134295 + EqualityComparer<TTwo>.Default.GetHashCode(parameterControlProvider);
                return hash;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces; null values render as empty text, e.g. "{
            // DestString = a, ParameterControlProvider =  }".
            return string.Format("{{ DestString = {0}, ParameterControlProvider = {1} }}",
                destString != null ? destString.ToString() : null,
                parameterControlProvider != null ? parameterControlProvider.ToString() : null);
        }
    }
}
