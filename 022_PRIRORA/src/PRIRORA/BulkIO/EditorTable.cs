/*
 * Holds an immutable pair of values, read through hostDomain and deviceChannel, with value
 * equality over both members and the same shape as DomainResolver.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;
using System.Collections.Generic;

namespace PRIRORA.BulkIO
{
	internal sealed class EditorTable<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0	activeManager;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1	wrapperSet;

		[DebuggerHidden]
		public			EditorTable(T0 activeManager, T1 wrapperSet)
		{
			this.activeManager = activeManager;
			this.wrapperSet = wrapperSet;
		}
		public					T0 hostDomain
		{
			[DebuggerHidden]
			get { return this.activeManager; }
		}
		public					T1 deviceChannel
		{
			[DebuggerHidden]
			get { return this.wrapperSet; }
		}
		[DebuggerHidden]
		public override			bool Equals(object value)
		{
			// Matches only another EditorTable of the same closed type, and compares each member
			// with its default comparer, under which two nulls are equal.
			EditorTable<T0, T1> m = value as EditorTable<T0, T1>;
			return m != null && EqualityComparer<T0>.Default.Equals(this.activeManager, m.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, m.wrapperSet);
		}
		[DebuggerHidden]
		public override			int GetHashCode()
		{
			// Combines both member hashes with a fixed seed and multiplier, so pairs equal under
			// Equals hash alike.
			return (unchecked(-1812995287 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
		}
		[DebuggerHidden]
		public override			string ToString()
		{
			// A null member prints as empty text, for example "{ hostDomain = , deviceChannel = x
			// }".
			return string.Format(null, "{{ hostDomain = {0}, deviceChannel = {1} }}", new object[] { this.activeManager?.ToString(), this.wrapperSet?.ToString() });
		}
	}
}
