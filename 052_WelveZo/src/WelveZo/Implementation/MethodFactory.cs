/*
 * Immutable pair of an id and a wordStream with value equality. Equals needs the same closed
 * generic type and both fields equal under the default comparers. GetHashCode mixes the two field
 * hashes with a fixed seed and multiplier, so equal instances hash the same. ToString prints both
 * fields and shows null ones as empty.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Implementation {
	internal sealed class MethodFactory<T0, T1> {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 idField;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 wordStreamField;

		[DebuggerHidden]
		public MethodFactory(T0 id, T1 wordStream) {
			idField = id;
			wordStreamField = wordStream;
		}

		public T0 id {
			get { return idField; }
		}

		public T1 wordStream {
			get { return wordStreamField; }
		}

		[DebuggerHidden]
		public override bool Equals(object value) {
			var other = value as MethodFactory<T0, T1>;
			return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(idField, other.idField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wordStreamField, other.wordStreamField);
		}

		[DebuggerHidden]
		public override int GetHashCode() {
			return (unchecked(-2020876253 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(idField)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wordStreamField);
		}

		[DebuggerHidden]
		public override string ToString() {
			return string.Format((System.IFormatProvider) null, "{{ id = {0}, wordStream = {1} }}", idField?.ToString(), wordStreamField?.ToString());
		}
	}
}
