/*
 * The signal detector's threshold level as a real-valued knob. It starts at -6.0206, has a lower
 * bound of -42 and an upper bound taken from the maximum of the large signal meter scale at -42
 * sensitivity, and is stored with offset real snapshot storage in the detector's section. Each
 * hardware update asks the owning StoreService to convert the current dB value to gain and send it
 * to its DSP process.
 */
namespace AudioServer
{
	internal class SymbolLayout : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs DefaultValue =
			new PRIRORA.NetworkTypes.RealValueEventArgs(-6.0206);
		
		private readonly StoreService signalDetector;

		/// <summary>
		/// Lower bound passed to the base constructor; the upper bound is read from the meter scale
		/// table.
		/// </summary>
		private const float MinThresholdDb = -42f;

		public SymbolLayout(string name,
		                     PRIRORA.NetworkTypes.AssignerRegularity regularity,
		                     int regular,
		                     int index,
		                     StoreService block) : base(DefaultValue, MinThresholdDb, PRIRORA.MeterSlotsLib.MeterTableScale.MaxScaleVal(PRIRORA.MeterSlotsLib.MeterDisplayType.SignalLarge, PRIRORA.NetworkTypes.Enums.Displays.MeterScale.LiveSignalMinus42Sensitivity))
		{
			signalDetector = block;
			
			// The knob is shown as a gate threshold with the dynamics threshold legends and a
			// linear scale, has unknown display units and uses independent link behaviour.
			SetFunctions(new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction(name,
			                                                     regularity,
			                                                     regular,
			                                                     index,
			                                                     PRIRORA.NetworkTypes.DisplayAs.DisplayAsGateThreshold,
			                                                     PRIRORA.DisplayUtils.StandardLegends.DynThresholdLegends,
			                                                     this,
			                                                     false,
			                                                     PRIRORA.NetworkTypes.ScaleType.Linear,
			                                                     double.NaN,
			                                                     double.NaN,
			                                                     1,
			                                                     PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
			                                                     PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent),
			             new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, signalDetector.AutoSection),
			             new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			signalDetector.ViewAssistant();
		}
	}
}
