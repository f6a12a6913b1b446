/*
 * Pairs two generically typed values in an immutable holder with value equality. Both values are
 * fixed by the constructor and exposed through read-only properties. Text form, equality and
 * hashing all read the same fields in one order, which keeps the equality and hash rules
 * consistent with each other.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib {

	internal sealed class ProjectTable<T0, T1> {

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 sessionPosition;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 rootUri;

		/// <summary>
		/// Hides this method from the debugger, so stepping passes over it.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public ProjectTable(T0 sessionPosition, T1 rootUri) {
			this.sessionPosition = sessionPosition;
			this.rootUri = rootUri;
		}

		public T0 readEvent { get { return sessionPosition; } }

		public T1 fs { get { return rootUri; } }

		[System.Diagnostics.DebuggerHidden]
		public override string ToString() {
			// Values 7 and null produce "{ readEvent = 7, fs =  }", because appending a null adds
			// no text.
			System.Text.StringBuilder buffer = new System.Text.StringBuilder();
			buffer.Append("{ readEvent = ");
			buffer.Append(sessionPosition);
			buffer.Append(", fs = ");
			buffer.Append(rootUri);
			buffer.Append(" }");
			return buffer.ToString();
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value) {
			// Fails for null or for any non-matching type; the default comparers then treat two
			// null fields as equal.
			ProjectTable<T0, T1> x = value as ProjectTable<T0, T1>;
			return x != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(sessionPosition, x.sessionPosition) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(rootUri, x.rootUri);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() {
			// Each step multiplies the running value before adding the next field's hash, so the
			// result depends on field order.
			int e = -1105076800;
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(sessionPosition);
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(rootUri);
			return e;
		}
	}
}
