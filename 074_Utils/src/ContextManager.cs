/*
 * Holds two values of separate generic types as an immutable pair compared by value. The
 * constructor stores both in readonly fields and two properties read them back. ToString, Equals
 * and GetHashCode all use the same two fields in the same order, so equal pairs hash alike.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib {

	internal sealed class ContextManager<T0, T1> {

		/// <summary>
		/// Hidden from debugger variable windows, so each value shows only once, under its
		/// property.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 sessionPosition;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 rootUri;

		[System.Diagnostics.DebuggerHidden]
		public ContextManager(T0 sessionPosition, T1 rootUri) {
			this.sessionPosition = sessionPosition;
			this.rootUri = rootUri;
		}

		public T0 sequenceNumber { get { return sessionPosition; } }

		public T1 rotatedFileStatus { get { return rootUri; } }

		[System.Diagnostics.DebuggerHidden]
		public override string ToString() {
			// For values 3 and "a" this yields "{ sequenceNumber = 3, rotatedFileStatus = a }"; a
			// null value appends nothing and leaves its slot empty.
			System.Text.StringBuilder buffer = new System.Text.StringBuilder();
			buffer.Append("{ sequenceNumber = ");
			buffer.Append(sessionPosition);
			buffer.Append(", rotatedFileStatus = ");
			buffer.Append(rootUri);
			buffer.Append(" }");
			return buffer.ToString();
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value) {
			// The as cast gives null for any other type, including this class with other type
			// arguments, so those comparisons return false.
			ContextManager<T0, T1> x = value as ContextManager<T0, T1>;
			return x != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(sessionPosition, x.sessionPosition) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(rootUri, x.rootUri);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() {
			// The seed is multiplied and the field hashes are added in order, so swapping the
			// values usually changes the hash.
			int e = -28605353;
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(sessionPosition);
			e = -1521134295 * e + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(rootUri);
			return e;
		}
	}
}
