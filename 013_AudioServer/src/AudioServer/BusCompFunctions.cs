using PRIRORA.GenericFunctionLib;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Enum generic function for BusCompAttack parameters
	/// </summary>
	class PluginLoader : EnumGenericFunction<BusCompAttack>
	{
		/// <summary>
		/// Default mode for this function
		/// </summary>
		private const BusCompAttack currentReason = BusCompAttack.PointOneMs;

		/// <summary>
		/// Default mod event rooted to that value.
		/// Used in the case of a value group that has no values
		/// </summary>
		static readonly EnumValueEventArgs<BusCompAttack> rootId = EnumValueEventArgs<BusCompAttack>.GetEnumValueEventArgs(currentReason);

		/// <summary>
		/// Parent function used in callbacks.
		/// </summary>
		private readonly BusComp userDataDisposed;

		/// <summary>
		/// Construct the function
		/// </summary>
		/// <param name="nameToken"> Function name. Must be unique to the session</param>
		/// <param name="reasonCount">Value group Id</param>
		/// <param name="syncObjectLength">Region Id this function is working in.</param>
		/// <param name="activeKeywords">generic function Id this function is working in.</param>
		/// <param name="activeNames">Back reference to parent function. Used to call functions it calls.</param>
		public PluginLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, BusComp activeNames)
			: base(rootId)
		{
			// The parent is stored before SetFunctions so that UpdateHardware has it if any
			// attached component triggers an update while being set up.
			userDataDisposed = activeNames;

			// The knob, the snapshot storage and the grouping all act on this function. The
			// snapshot storage reads activeNames.AutoSection, so activeNames must not be null.
			SetFunctions(new EnumGenericAssignerFunction<BusCompAttack>(nameToken, syncObjectLength, reasonCount, activeKeywords, StandardLegends.DynAttackLegends
				, this, DisplayAs.DisplayAsEnum), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}
		private void DeployAssistant()
		{
		}
		/// <summary>
		/// Method called when the function is asked to update it's hardware.
		/// </summary>
		protected override void UpdateHardware()
		{
			((TraceSource)BusComp.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "BusCompAttackFunction: Update Hardware called with value {0}"
				, CurrentEnumValue.EnumValue);

			// Hardware is pushed through the parent rather than here. Every change of attack mode,
			// including one arriving from a snapshot or a linked group, reaches the parent through
			// this call.
			userDataDisposed.DeleteGroup();
		}
	}

	/// <summary>
	/// Real generic function for making BusCompMakeUp parameters
	/// </summary>
	class StoreToken : RealGenericFunction
	{
		/// <summary>
		/// Parent function used in callbacks.
		/// </summary>
		private readonly BusComp containerHandle;

		/// <summary>
		/// Default mod event rooted to that value.
		/// Used in the case of a value group that has no values
		/// </summary>
		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

		/// <summary>
		/// Construct the function
		/// </summary>
		/// <param name="nameToken"> Function name. Must be unique to the session</param>
		/// <param name="reasonCount">Value group Id</param>
		/// <param name="syncObjectLength">Region Id this function is working in.</param>
		/// <param name="activeKeywords">generic function Id this function is working in. </param>
		/// <param name="activeNames">Back reference to parent function. Used to call functions it calls.</param>
		public StoreToken(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, BusComp activeNames)
			: base(windowCount, -20.0, 20.0, double.NaN, double.NaN, false)
		{
			// The parent is stored before SetFunctions so that UpdateHardware has it if any
			// attached component triggers an update while being set up.
			containerHandle = activeNames;

			// The offset storage and relative grouping treat the value as an offset. The range is
			// -20 to 20, and 0 is the default used when the value group is empty.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
				DisplayAs.DisplayAsGain, StandardLegends.DynMakeUpGainLegends, this, false, ScaleType.Linear), 
				new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this, null));
		}
		private void DeployAssistant()
		{
		}
		/// <summary>
		/// Method called when the function is asked to update it's hardware.
		/// </summary>
		protected override void UpdateHardware()
		{
			((TraceSource)BusComp.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "BusCompMakeUpFunction: Update Hardware called with value {0}"
				, CurrentRealValue);

			// Make-up gain reaches the hardware only through this parent call. The value pushed is
			// the one already clamped to the -20 to 20 range set in the constructor.
			containerHandle.JoinTemplate();
		}
	}

	/// <summary>
	/// Real generic function for BusCompMix parameters
	/// </summary>
	class PartitionService : RealGenericFunction
	{
		/// <summary>
		/// Parent function used in callbacks.
		/// </summary>
		private readonly BusComp valuesToken;

		/// <summary>
		/// Default mod event rooted to that value.
		/// Used in the case of a value group that has no values
		/// </summary>
		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);

		/// <summary>
		/// Construct the function
		/// </summary>
		/// <param name="nameToken"> Function name. Must be unique to the session</param>
		/// <param name="reasonCount">Value group Id</param>
		/// <param name="syncObjectLength">Region Id this function is working in.</param>
		/// <param name="activeKeywords">generic function Id this function is working in.</param>
		/// <param name="activeNames">Back reference to parent function. Used to call functions it calls.</param>
		public PartitionService(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, BusComp activeNames)
			: base(windowCount, 0.0, 100.0, double.NaN, double.NaN, false)
		{
			// The parent is stored before SetFunctions so that UpdateHardware has it if any
			// attached component triggers an update while being set up.
			valuesToken = activeNames;

			// The range is 0 to 100 percent wet, shown as a linear knob. The relative grouping
			// moves linked members by offsets within this range.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
				DisplayAs.DisplayAsPercent, StandardLegends.FxMixLegends, this, false, ScaleType.Linear), 
				new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this, null));
		}
		private void DeployAssistant()
		{
		}
		/// <summary>
		/// Method called when the function is asked to update it's hardware.
		/// </summary>
		protected override void UpdateHardware()
		{
			((TraceSource)BusComp.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "BusCompMixFunction: Update Hardware called with value {0}"
				, CurrentRealValue);

			// Mix reaches the hardware only through this parent call. The value is one already
			// held within 0 to 100, where 100 is the default fully wet setting.
			valuesToken.RebuildPartition();
		}
	}
}
