/*
 * Immutable pair of two values with value equality, hashing and text form. Equality compares both
 * components with their default comparers, and the hash mixes both through the same comparers, so
 * equal pairs always hash alike and pairs work as dictionary keys.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace PRIRORA.DanteDotNet.Diagnostics {
	using System;
	sealed class RegistryService<T0, T1> {

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly T0 previousKeywords;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly T1 urlInstance;
		[DebuggerHidden]
		public RegistryService(T0 previousKeywords, T1 urlInstance) {
			this.previousKeywords = previousKeywords;
			this.urlInstance = urlInstance;
		}
		public T0 rxChannel {
			get {
				return this.previousKeywords;
			}
		}
		public T1 subscriptionRequest {
			get {
				return this.urlInstance;
			}
		}
		[DebuggerHidden]
		public override bool Equals(object value) {
			// Null or an object of another type, including another RegistryService with different
			// type arguments, is never equal.
			var ActiveReview = value as RegistryService<T0, T1>;
			return ActiveReview != null && EqualityComparer<T0>.Default.Equals(this.previousKeywords, ActiveReview.previousKeywords) && EqualityComparer<T1>.Default.Equals(this.urlInstance, ActiveReview.urlInstance);
		}
		[DebuggerHidden]
		public override int GetHashCode() {
			// Unchecked arithmetic lets the hash overflow and wrap instead of throwing.
			return (unchecked(1847793579 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.urlInstance);
		}
		[DebuggerHidden]
		public override string ToString() {

			return string.Format(null, "{{ rxChannel = {0}, subscriptionRequest = {1} }}", this.previousKeywords, this.urlInstance);
		}

	}
}
