/*
 * Immutable generic pair exposed as left and right, with value-based equality and a combined hash,
 * so instances compare and hash by content.
 */
using PRIRORA.GenericFunctionLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;


namespace PRIRORA.GenericFunctionLib {
    internal sealed class ContextService<T0, T1> {
        [DebuggerHidden]
        public ContextService(T0 queryID, T1 activeFont) {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        public T0 left {
            get { return queryID; }
        }

        public T1 right {
            get { return activeFont; }
        }

        [DebuggerHidden]
        public override string ToString() {
            // Produces text such as "{ left = 1, right = x }". StringBuilder.Append(object) writes
            // nothing for a null field.
            StringBuilder sb = new StringBuilder();
            sb.Append("{ left = ");
            sb.Append((object)queryID);
            sb.Append(", right = ");
            sb.Append((object)activeFont);
            sb.Append(" }");
            return sb.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value) {
            ContextService<T0, T1> other = value as ContextService<T0, T1>;
            // Only another ContextService with the same type arguments can be equal, because the
            // as-cast yields null for null or any other type. Each field is compared with its
            // type's default comparer, so two null fields compare equal.
            return (((other != null) && EqualityComparer<T0>.Default.Equals(queryID, other.queryID)) && EqualityComparer<T1>.Default.Equals(activeFont, other.activeFont));
        }

        [DebuggerHidden]
        public override int GetHashCode() {
            // The hash starts from a fixed seed, and each field's hash is folded in by multiplying
            // by -1521134295 and adding, with overflow wrapping in the default unchecked context.
            // Pairs that Equals treats as equal therefore get equal hashes.
            int hashCode = -1876593290;
            hashCode = (-1521134295 * hashCode) + EqualityComparer<T0>.Default.GetHashCode(queryID);
            return (-1521134295 * hashCode) + EqualityComparer<T1>.Default.GetHashCode(activeFont);
        }
    }
}
