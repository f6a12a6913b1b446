/*
 * Immutable two-value pair with value equality: instances match when both components are equal
 * under their default comparers, and hashing and text output use both components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace PRIRORA.DanteDotNet
{
	internal sealed class EditorStack<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 networkIdValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 resourceValue;

		[DebuggerHidden]
		public EditorStack(T0 networkId, T1 resource)
		{
			this.networkIdValue = networkId;
			this.resourceValue = resource;
		}

		public T0 networkId => networkIdValue;

		public T1 resource => resourceValue;

		[DebuggerHidden]
		public override bool Equals(object value)
		{
			// A null argument or an object of any other type gives null here, so Equals returns
			// false.
			EditorStack<T0, T1> equatable = value as EditorStack<T0, T1>;
			return equatable != null && EqualityComparer<T0>.Default.Equals(networkIdValue, equatable.networkIdValue) && EqualityComparer<T1>.Default.Equals(resourceValue, equatable.resourceValue);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// Uses the same default comparers as Equals, so equal pairs, including pairs with null
			// components, get equal hashes.
			return (unchecked(-788459637 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(networkIdValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(resourceValue);
		}

		[DebuggerHidden]
		public override string ToString()
		{
			// Doubled braces print literal braces, e.g. networkId 5 and resource "a" give {
			// networkId = 5, resource = a }.
			return string.Format(null, "{{ networkId = {0}, resource = {1} }}", networkIdValue, resourceValue);
		}
	}
}
