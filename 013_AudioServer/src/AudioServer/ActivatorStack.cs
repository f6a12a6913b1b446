/*
 * Wraps a stored boolean setting for one transmission-mode block and turns its changes into a
 * containerInstance event, which listeners read back through DeployForm.
 */
using System;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ActivatorStack : BoolGenericFunction, TeltanexContext
	{
		protected readonly ComponentDesigner previousColor;

		public ActivatorStack(string name, AssignerRegularity regularity, int index, int mode, string[] names, BoolValueEventArgs defaultValue, ComponentDesigner block) : base(defaultValue, false)
		{
			this.previousColor = block;
			this.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, mode, names, this), new SnapshotStorageGenericStorage(this, block.AutoSection), new NoGenericGrouping(this));
		}

		public event EventHandler containerInstance;
		private void RaiseChanged() { EventHandler handler = this.containerInstance; if (handler != null) { handler(this, EventArgs.Empty); } }

		public virtual bool DeployForm { get { return this.CurrentBoolValue.BoolValue; } }
		void TeltanexContext.FindDevice() { this.RaiseChanged(); }
		/// <summary>
		/// Raises the event only while the owning block's mode is the active one, so stored changes
		/// to an inactive mode stay silent until FindDevice replays them.
		/// </summary>
		protected override void UpdateHardware()
		{
			if (this.previousColor.ReduceClient) { this.RaiseChanged(); }
		}
	}
}
