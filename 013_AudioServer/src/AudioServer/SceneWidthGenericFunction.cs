/*
 * Backs the auto-pan width knob, a percentage from 0 to 100 with a default of 100, using the
 * shared width legends. The value is stored per snapshot and linked across groups. UpdateHardware
 * forwards it through the owning server's UpdateWidth.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	class SceneWidthGenericFunction : RealGenericFunction
	{
		private readonly AutoPanServer _autoPanServer;

		public SceneWidthGenericFunction(string controlName,
				AssignerRegularity regularity, int regular, int regularity2,
				AutoPanServer autoPanServer)
			: base(defaultRealValue,
				  0.0,
				  100.0,
				  Double.NaN, Double.NaN)
		{
			this._autoPanServer = autoPanServer;
			SetFunctions(new KnobGenericAssignerFunction(controlName, regularity, regular, regularity2,
														 DisplayAs.DisplayAsPercent, StandardLegends.FxWidthLegends,
														 this),
						 new OffsetRealSnapshotStorageGenericStorage(this, autoPanServer.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_autoPanServer.UpdateWidth();
		}
		/// <summary>
		/// Because this field is static, it is set before the base call reads it; the default of
		/// 100 is the top of the range.
		/// </summary>
		private static readonly RealValueEventArgs defaultRealValue = new RealValueEventArgs(100);
	}
}
