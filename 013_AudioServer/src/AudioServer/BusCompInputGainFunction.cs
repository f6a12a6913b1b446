using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
	#region BusCompInputGainFunction

	/// <summary>
	/// Bus Compressor input gain function.
	/// </summary>
	class BusCompInputGainFunction : RealGenericFunction
	{
		#region Fields

		/// <summary>
		/// Query and set the current input gain on the hardware.
		/// </summary>
		readonly BusComp hardware;

		#endregion

		#region Construction

		/// <summary>
		/// Instantiate a BusCompInputGainFunction.
		/// </summary>
		public BusCompInputGainFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, BusComp activeNames)
			: base(zeroValue, -20.0, 20.0, double.NaN, double.NaN, false)
		{
			hardware = activeNames;
			// Set before SetFunctions so the hardware reference exists before the knob, snapshot
			// storage and grouping are attached.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, 
				StandardLegends.FxInputGainLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion

		#region Fields

		/// <summary>
		/// A real value event args of value zero.
		/// </summary>
		static readonly RealValueEventArgs zeroValue = new RealValueEventArgs(0.0);

		#endregion

		#region Methods

		/// <summary>
		/// Set the input gain on hardware.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Verbose level, so this appears only when the trace source passes verbose events.
			BusComp.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
				"BusCompInputGainFunction: Update Hardware called with value {0}",
				CurrentRealValue);

			hardware.ReduceFunction();
		}

		#endregion
	}

	#endregion
}
