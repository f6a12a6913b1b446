/*
 * Backs the auto-pan smoothing knob, a percentage from 0 to 100 with a default of 50. The value is
 * stored per snapshot and linked across groups. UpdateHardware forwards it through the owning
 * server's UpdateSmoothing, whose validity depends on the steps setting.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	class SceneSmoothingGenericFunction : RealGenericFunction
	{
		private static readonly string[] Legends = { "Smth", "Smooth", "Smoothing" };
		private readonly AutoPanServer _autoPanServer;

		public SceneSmoothingGenericFunction(string controlName,
				AssignerRegularity regularity, int regular, int regularity2,
				AutoPanServer autoPanServer)
			: base(defaultRealValue,
				  0.0,
				  100.0,
				  Double.NaN, Double.NaN)
		{
			this._autoPanServer = autoPanServer;
			SetFunctions(new KnobGenericAssignerFunction(controlName, regularity, regular, regularity2,
														 DisplayAs.DisplayAsPercent, Legends,
														 this),
						 new OffsetRealSnapshotStorageGenericStorage(this, autoPanServer.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_autoPanServer.UpdateSmoothing();
		}
		/// <summary>
		/// Because this field is static, it is set before the constructor's base call reads it; 50
		/// lies in the middle of the 0..100 range.
		/// </summary>
		private static readonly RealValueEventArgs defaultRealValue = new RealValueEventArgs(50);
	}
}
