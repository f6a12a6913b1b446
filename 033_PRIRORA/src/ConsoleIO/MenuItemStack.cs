/*
 * Immutable pair that ClientFactory uses to hold each registry entry's destination string and
 * parameter-control provider, so that filters and printing can read both by name. Equality
 * compares both components with their default comparers, and the hash combines both component
 * hashes, so equal pairs hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ConsoleIO
{
	internal sealed class MenuItemStack<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 destString;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 parameterControlProvider;


		[DebuggerHidden]
		public MenuItemStack(T0 destString, T1 parameterControlProvider)
		{
			this.destString               = destString;
			this.parameterControlProvider = parameterControlProvider;
		}

		public T0 DestString => destString;

		public T1 ParameterControlProvider => parameterControlProvider;

		[DebuggerHidden]
		public override bool Equals(object value)
		{
			return value is MenuItemStack<T0, T1> other && EqualityComparer<T0>.Default.Equals(destString, other.destString) && EqualityComparer<T1>.Default.Equals(parameterControlProvider, other.parameterControlProvider);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// An unchecked multiply-add of a seed with each component hash. A null component adds
			// the default comparer's hash for null.
			return((unchecked(-746894062 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(destString)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parameterControlProvider));
		}

		[DebuggerHidden]
		public override string ToString()
		{
			return $"{{ DestString = {destString}, ParameterControlProvider = {parameterControlProvider} }}";
		}
	}
}
