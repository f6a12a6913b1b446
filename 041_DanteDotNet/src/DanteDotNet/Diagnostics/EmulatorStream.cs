/*
 * Immutable pair of two values with value equality, hashing and text form. Equals and GetHashCode
 * both go through the default comparers of T0 and T1, so equal pairs hash alike and the pair can
 * serve as a dictionary key.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace PRIRORA.DanteDotNet.Diagnostics {
	using System;
	sealed class EmulatorStream<T0, T1> {

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly T0 previousKeywords;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly T1 urlInstance;
		[DebuggerHidden]
		public EmulatorStream(T0 previousKeywords, T1 urlInstance) {
			this.previousKeywords = previousKeywords;
			this.urlInstance = urlInstance;
		}
		public T0 device {
			get {
				return this.previousKeywords;
			}
		}
		public T1 configs {
			get {
				return this.urlInstance;
			}
		}
		[DebuggerHidden]
		public override bool Equals(object value) {
			// Only another EmulatorStream with identical type arguments can be equal; null or any
			// other type gives false.
			var ActiveReview = value as EmulatorStream<T0, T1>;
			return ActiveReview != null && EqualityComparer<T0>.Default.Equals(this.previousKeywords, ActiveReview.previousKeywords) && EqualityComparer<T1>.Default.Equals(this.urlInstance, ActiveReview.urlInstance);
		}
		[DebuggerHidden]
		public override int GetHashCode() {
			// The multiplications are unchecked, so overflow wraps and never throws.
			return (unchecked(306775963 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.urlInstance);
		}
		[DebuggerHidden]
		public override string ToString() {

			return string.Format(null, "{{ device = {0}, configs = {1} }}", this.previousKeywords, this.urlInstance);
		}

	}
}
