/*
 * Backs the auto-pan offset knob, a real value from -1.0 to 1.0 shown as a left/right pan. The
 * value is stored per snapshot and linked across master/slave groups. UpdateHardware forwards it
 * through the owning server's UpdateOffset.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	class SceneOffsetGenericFunction : RealGenericFunction
	{
		private static readonly string[] Legends = { "Pan", "Pan Offset" };
		private readonly AutoPanServer _autoPanServer;

		public SceneOffsetGenericFunction(string controlName,
				AssignerRegularity regularity, int regular, int regularity2,
				AutoPanServer autoPanServer)
			: base(defaultRealValue, 
				  -1.0,
				  1.0,
				  Double.NaN, Double.NaN)
		{
			this._autoPanServer = autoPanServer;
			SetFunctions(new KnobGenericAssignerFunction(controlName, regularity, regular, regularity2,
														 DisplayAs.DisplayAsPanLeftRight, Legends,
														 this),
						 new OffsetRealSnapshotStorageGenericStorage(this, autoPanServer.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_autoPanServer.UpdateOffset();
		}
		/// <summary>
		/// Because this field is static, it is set before the constructor's base call reads it,
		/// even though it is declared below.
		/// </summary>
		private static readonly RealValueEventArgs defaultRealValue = new RealValueEventArgs(0);
	}
}
