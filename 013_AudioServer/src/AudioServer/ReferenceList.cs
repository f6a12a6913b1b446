/*
 * Wraps a stored enum setting for one transmission-mode block. It raises containerInstance on
 * updates only while that block's mode is active, and again whenever FindDevice replays it;
 * ChangeTextFile reads the current value.
 */
using System;
using System.Collections.Generic;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ReferenceList<TEnum> : EnumGenericFunction<TEnum>, TeltanexContext where TEnum : struct, System.Enum
	{
		protected readonly ComponentDesigner previousColor;

		/// <summary>
		/// The block comes before the default value here, unlike the other variants; a null values
		/// list is passed straight to the base.
		/// </summary>
		public ReferenceList(string name, AssignerRegularity regularity, int index, int mode, string[] names, ComponentDesigner block, EnumValueEventArgs<TEnum> defaultValue, IEnumerable<TEnum> values = null) : base(defaultValue, values, false)
		{
			this.previousColor = block;
			this.SetFunctions(new EnumGenericAssignerFunction<TEnum>(name, regularity, index, mode, names, this), new SnapshotStorageGenericStorage(this, block.AutoSection), new NoGenericGrouping(this));
		}

		public event EventHandler containerInstance;
		private void RaiseChanged() { EventHandler handler = this.containerInstance; if (handler != null) { handler(this, EventArgs.Empty); } }

		public TEnum ChangeTextFile { get { return this.CurrentEnumValue.EnumValue; } }
		void TeltanexContext.FindDevice() { this.RaiseChanged(); }
		protected override void UpdateHardware()
		{
			if (this.previousColor.ReduceClient) { this.RaiseChanged(); }
		}
	}
}
