/*
 * Backs the auto-pan steps knob, an integer value with a floor of 2 and a default of 2. The value
 * is stored per snapshot and linked across groups. UpdateHardware calls UpdateSteps, which also
 * refreshes smoothing and reset validity.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	class SceneStepsGenericFunction : IntRealGenericFunction
	{
		private static readonly string[] Legends = { "Stp", "Steps" };
		private readonly AutoPanServer _autoPanServer;

		public SceneStepsGenericFunction(string controlName,
				AssignerRegularity regularity, int regular, int regularity2,
				AutoPanServer autoPanServer)
			: base(defaultRealValue,
				  2.0,
				  int.MaxValue,
				  Double.NaN, 16.0, false)
		{
			this._autoPanServer = autoPanServer;
			SetFunctions(new KnobGenericAssignerFunction(controlName, regularity, regular, regularity2,
														 DisplayAs.DisplayAsAutoPanNumberOfSteps, Legends,
														 this),
						 new OffsetRealSnapshotStorageGenericStorage(this, autoPanServer.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_autoPanServer.UpdateSteps();
		}
		/// <summary>
		/// Because this field is static, it is set before the base call reads it; the default of 2
		/// equals the minimum.
		/// </summary>
		private static readonly RealValueEventArgs defaultRealValue = new RealValueEventArgs(2);
	}
}
