/*
 * Keeps two values of independent generic types as one immutable pair with value semantics. The
 * constructor sets both readonly fields, which are then only read, through properties. ToString,
 * Equals and GetHashCode each use both fields in the same order, so any two pairs that compare
 * equal also return equal hash codes.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib {

	internal sealed class ToolbarFactory<T0, T1> {

		/// <summary>
		/// Kept out of debugger views; the id and attribute properties show these values instead.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 sessionPosition;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 rootUri;

		[System.Diagnostics.DebuggerHidden]
		public ToolbarFactory(T0 sessionPosition, T1 rootUri) {
			this.sessionPosition = sessionPosition;
			this.rootUri = rootUri;
		}

		public T0 id { get { return sessionPosition; } }

		public T1 attribute { get { return rootUri; } }

		[System.Diagnostics.DebuggerHidden]
		public override string ToString() {
			// With values 1 and "x" the result is "{ id = 1, attribute = x }"; a null value leaves
			// its part blank.
			System.Text.StringBuilder buffer = new System.Text.StringBuilder();
			buffer.Append("{ id = ");
			buffer.Append(sessionPosition);
			buffer.Append(", attribute = ");
			buffer.Append(rootUri);
			buffer.Append(" }");
			return buffer.ToString();
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value) {
			// Pairs of another type, or with different type arguments, fail the cast and are
			// unequal.
			ToolbarFactory<T0, T1> x = value as ToolbarFactory<T0, T1>;
			return x != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(sessionPosition, x.sessionPosition) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(rootUri, x.rootUri);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() {
			// Each field's hash is folded in after multiplying the running value, so field order
			// affects the result.
			int e = -1953001242;
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(sessionPosition);
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(rootUri);
			return e;
		}
	}
}
