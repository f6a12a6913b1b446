/*
 * Enum-valued generic function that builds its assigner function, snapshot storage and grouping at
 * construction, and raises nextWrapper when its PathLive settings may have changed.
 */
using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class StreamFactory<TyEnumFunction> : EnumGenericFunction<TyEnumFunction>, TeltanexContext where TyEnumFunction : struct, Enum
	{
		protected readonly ComponentDesigner valuesEnabled;

		public StreamFactory(string name, AssignerRegularity regularity, int regular, int functionIndex, string[] labels, ComponentDesigner settings, EnumValueEventArgs<TyEnumFunction> value, IEnumerable<TyEnumFunction> allowedValues = null) : base(value, allowedValues, false)
		{
			valuesEnabled = settings;
			SetFunctions(new EnumGenericAssignerFunction<TyEnumFunction>(name, regularity, regular, functionIndex, labels, this, DisplayAs.DisplayAsEnum), new SnapshotStorageGenericStorage(this, settings.AutoSection), new NoGenericGrouping(this));
		}

		#region PathLive support

		public event EventHandler nextWrapper;

		private void RaisePathLiveSettingsChanged()
		{
			// Reading the event into a local first keeps a handler removed on another thread
			// between the check and the call from causing a null invocation.
			EventHandler onPathLiveSettingsChanged = nextWrapper;
			if (onPathLiveSettingsChanged != null)
				onPathLiveSettingsChanged(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// Retrieves the value of the enum
		/// </summary>
		public TyEnumFunction ExtractPlugin => CurrentEnumValue.EnumValue;

		void TeltanexContext.FindDevice() => RaisePathLiveSettingsChanged();
		protected override void UpdateHardware()
		{
			// Hardware updates notify PathLive listeners only when this settings flag is set,
			// whereas the TeltanexContext.FindDevice call notifies unconditionally.
			if (valuesEnabled.ReduceClient)
				RaisePathLiveSettingsChanged();
		}
	}
}
