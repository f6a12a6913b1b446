/*
 * Holds an immutable pair of values, read through portRange and port, with value equality over
 * both members. ForceDeviceCommand.ForceAll builds one for each primary port so a failure message
 * can report the port's range alongside the port.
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
	internal sealed class DomainResolver<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0		activeManager;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1		wrapperSet;

		[DebuggerHidden]
		public					DomainResolver(T0 activeManager, T1 wrapperSet)
		{
			this.activeManager = activeManager;
			this.wrapperSet = wrapperSet;
		}
		public					T0 portRange
		{
			[DebuggerHidden]
			get { return this.activeManager; }
		}
		public					T1 port
		{
			[DebuggerHidden]
			get { return this.wrapperSet; }
		}
		[DebuggerHidden]
		public override			bool Equals(object value)
		{
			// The class is sealed, so the cast succeeds only for the same closed generic type;
			// each member is compared with its default equality comparer, under which two nulls
			// are equal.
			DomainResolver<T0, T1> m = value as DomainResolver<T0, T1>;
			return m != null && EqualityComparer<T0>.Default.Equals(this.activeManager, m.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, m.wrapperSet);
		}
		[DebuggerHidden]
		public override			int GetHashCode()
		{
			// Mixes each member's default hash into a fixed seed with a fixed multiplier, so pairs
			// equal under Equals hash alike.
			return (unchecked(-414813071 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
		}
		[DebuggerHidden]
		public override			string ToString()
		{
			// A null member prints as empty text; the doubled braces are literal braces in the
			// format.
			return string.Format(null, "{{ portRange = {0}, port = {1} }}", new object[] { this.activeManager?.ToString(), this.wrapperSet?.ToString() });
		}
	}
}
