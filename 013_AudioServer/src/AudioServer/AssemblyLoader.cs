/*
 * Defines parameter classes that each bind one control value to the processing block handed to
 * their constructor, deriving from a boolean, real or enum generic function base. Each constructor
 * passes a static default to the base, then calls SetFunctions with three collaborators in a fixed
 * order: an assigner built from the header string, the AssignerRegularity and two integers; a
 * snapshot storage tied to the block's AutoSection; and a master-slave grouping. The block is kept
 * in a field, and the overridden UpdateHardware hook forwards to exactly one method on it. Three
 * of the hooks first write a Verbose trace line with the current value.
 */
using System;
using System.Diagnostics;

namespace AudioServer
{
	/// <summary>
	/// Boolean function bound to a DynamicsProcessingBlock with a default of false. Its switch
	/// assigner is labelled by childSession. It is the only class here grouped with
	/// BoolRelativeMasterSlaveGenericGrouping rather than LinkToMasterSlaveGenericGrouping.
	/// </summary>
	internal class DiskSerializer : PRIRORA.GenericFunctionLib.BoolGenericFunction
	{
		public DiskSerializer
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DynamicsProcessingBlock nodeLength
		)
		: base(wrapperID, false)
		{
			// The collaborators go in the order assigner, storage, grouping, which every class
			// here follows. Each one is constructed with this instance.
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					childSession,
					(this)
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.BoolRelativeMasterSlaveGenericGrouping
				(
					this
				)
			);

			// The block is stored after SetFunctions returns, whereas the real-valued classes
			// store it before. UpdateHardware reads this field.
			this.previousManager = nodeLength;
		}

		private readonly DynamicsProcessingBlock previousManager;
		/// <summary>
		/// It is static so the base(...) initializer can read it, because instance members cannot
		/// be used in a constructor initializer.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs wrapperID = PRIRORA.NetworkTypes.BoolValueEventArgs.False;
		/// <summary>
		/// Label list for the switch assigner. It fills the slot that ProcessHelper fills from
		/// StandardLegends.
		/// </summary>
		private static readonly string[] childSession = new string[] { "Tube" };

		/// <summary>
		/// Overrides the base hook and only forwards to UpdateEnableWarmth on the stored block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.UpdateEnableWarmth();
		}
	}
	/// <summary>
	/// Real-valued function on a DynamicsProcessingBlock. The base receives a default of 0 followed
	/// by 0, 1000, 1 and NaN. Its knob shows the value as time with DynHoldLegends on a linear
	/// scale. TextFileType is built with the same arguments but targets a ContextList.
	/// </summary>
	internal class DatabaseQueue : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public DatabaseQueue
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DynamicsProcessingBlock nodeLength
		)
		: base(wrapperID, 0, 1000, 1, double.NaN, false)
		{
			// The block is stored before SetFunctions, so the field is already set while the
			// collaborators are constructed.
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsTime,
					PRIRORA.DisplayUtils.StandardLegends.DynHoldLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly DynamicsProcessingBlock previousManager;
		/// <summary>
		/// In every real-valued class here, the static default lies between the first two numbers
		/// passed to base. Here that is 0 ≤ 0 ≤ 1000.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(0);

		/// <summary>
		/// Forwards to UpdateHoldoff on the block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.UpdateHoldoff();
		}
	}
	/// <summary>
	/// Real-valued function on a DynamicsProcessingBlock, displayed as a percent ratio with
	/// DynRatioLegends. The base receives 1, 1e12, NaN and 30.0 after a default of 1. PathInvoker
	/// passes the same numbers. The two differ in block type, constructor parameter order and the
	/// second-to-last knob boolean, which is true here and false there.
	/// </summary>
	internal class EmulatorAttribute : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public EmulatorAttribute
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DynamicsProcessingBlock nodeLength
		)
		: base(wrapperID, 1, 1000000000000.0, double.NaN, 30.0, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsPercentRatio,
					PRIRORA.DisplayUtils.StandardLegends.DynRatioLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					true,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly DynamicsProcessingBlock previousManager;
		/// <summary>
		/// The default of 1 equals the first number passed to base, so it sits at the low end of
		/// the 1 to 1e12 span.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(1);

		/// <summary>
		/// Forwards to UpdateRatio on the block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.UpdateRatio();
		}
	}
	/// <summary>
	/// Real-valued function on a SelectionType, shown as a frequency with HpfFreqLegends. It and
	/// RegistryManager, the other frequency knob, pair FactorRealSnapshotStorageGenericStorage with
	/// FactorRelativeMasterSlaveGenericGrouping. Every other real-valued class pairs the Offset
	/// variants.
	/// </summary>
	internal class AddinFactory : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public AddinFactory
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			SelectionType nodeLength
		)
		: base(wrapperID, 20, 20000, double.NaN, double.NaN, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsFreq,
					PRIRORA.DisplayUtils.StandardLegends.HpfFreqLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.FactorRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.FactorRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly SelectionType previousManager;
		/// <summary>
		/// The default of 20 equals the lower number passed to base, with 20000 as the upper.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(20);

		/// <summary>
		/// Forwards to ShowView on the SelectionType.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.ShowView();
		}
	}
	/// <summary>
	/// Real-valued function on a ContextList, displayed as time with DynAttackLegends. The base
	/// receives 0.03 and 100 after the default.
	/// </summary>
	internal class RegistryAttribute : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public RegistryAttribute
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			ContextList nodeLength
		)
		: base(wrapperID, 0.03, 100, double.NaN, double.NaN, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsTime,
					PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly ContextList previousManager;
		/// <summary>
		/// The default of 1 falls inside 0.03 to 100. It is a separate static instance from the
		/// wrapperID fields in EmulatorAttribute and PathInvoker, although all three hold 1.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(1);

		/// <summary>
		/// Forwards to DeleteGroup on the ContextList.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.DeleteGroup();
		}
	}
	/// <summary>
	/// Boolean function on a ContextList with a default of false and
	/// LinkToMasterSlaveGenericGrouping. It is built exactly like PathFactory except for its label
	/// list and the block method it calls.
	/// </summary>
	internal class AddinType : PRIRORA.GenericFunctionLib.BoolGenericFunction
	{
		public AddinType
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			ContextList nodeLength
		)
		: base(wrapperID, false)
		{
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					childSession,
					(this)
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this)
			);
			// Plays the same role as previousManager in the sibling classes. It is stored after
			// SetFunctions and read by UpdateHardware.
			this.wrapperLength = nodeLength;
		}

		private readonly ContextList wrapperLength;
		private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs wrapperID = PRIRORA.NetworkTypes.BoolValueEventArgs.False;
		/// <summary>
		/// Single-entry label list for the switch assigner.
		/// </summary>
		private static readonly string[] childSession = new string[] { "Duck" };

		/// <summary>
		/// Forwards to BatchBuildDomain on the ContextList.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.wrapperLength.BatchBuildDomain();
		}
	}
	/// <summary>
	/// Real-valued time function on a ContextList. Its base and knob arguments are identical to
	/// DatabaseQueue's, including the 0 to 1000 span and the default of 0.
	/// </summary>
	internal class TextFileType : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public TextFileType
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			ContextList nodeLength
		)
		: base(wrapperID, 0, 1000, 1, double.NaN, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsTime,
					PRIRORA.DisplayUtils.StandardLegends.DynHoldLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly ContextList previousManager;
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(0);

		/// <summary>
		/// Forwards to ShowPane on the ContextList.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.ShowPane();
		}
	}
	/// <summary>
	/// Boolean function on a ContextList with a default of false, grouped through
	/// LinkToMasterSlaveGenericGrouping.
	/// </summary>
	internal class PathFactory : PRIRORA.GenericFunctionLib.BoolGenericFunction
	{
		public PathFactory(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			ContextList nodeLength
		)
		: base(wrapperID, false)
		{
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					childSession,
					(this)
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this)
			);
			this.previousManager = nodeLength;
		}

		private readonly ContextList previousManager;
		private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs wrapperID = PRIRORA.NetworkTypes.BoolValueEventArgs.False;
		/// <summary>
		/// Single-entry label list for the switch assigner.
		/// </summary>
		private static readonly string[] childSession = new string[] { "Inv" };

		/// <summary>
		/// Forwards to UnregisterStream on the ContextList.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.UnregisterStream();
		}
	}
	/// <summary>
	/// Real-valued gain function on a ContextList whose base receives -80 and -0. Because -0
	/// compares equal to 0 as a double, the upper number behaves as zero. It is the only class that
	/// passes true as the first knob boolean, and it uses a logarithmic scale with DynRangeLegends.
	/// </summary>
	internal class EditorSettings : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public EditorSettings
		(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			ContextList nodeLength
		)
		: base(wrapperID, -80, -0, double.NaN, double.NaN, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsGain,
					PRIRORA.DisplayUtils.StandardLegends.DynRangeLegends,
					(this),
					true,
					PRIRORA.NetworkTypes.ScaleType.Logarithmic,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					true,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly ContextList previousManager;
		/// <summary>
		/// The default of 0 equals the upper number -0 passed to base.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(0);

		private void QuoteStream()
		{
		}

		/// <summary>
		/// Forwards to HidePage on the ContextList.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.HidePage();
		}
	}
	/// <summary>
	/// Enum function over DeEsserCompressionMode bound to a DeEsserBlock. Its constructor takes the
	/// int before the AssignerRegularity, the reverse of the dynamics and ContextList classes. It
	/// swaps them back when building the assigner, so the assigner sees the same order everywhere.
	/// The base receives valuesInstance, null and false.
	/// </summary>
	internal class DockingPaneSettings : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.DeEsserCompressionMode>
	{
		public DockingPaneSettings
		(
			string queryHeader,
			int currentKeywords,
			PRIRORA.NetworkTypes.AssignerRegularity firstUserData,
			int timerMap,
			DeEsserBlock nodeLength
		)
		: base(
		  valuesInstance,
		  null,
		  false
		)
		{
			// The enum assigner also takes DisplayAsEnum and uses childSession as its label list.
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<PRIRORA.NetworkTypes.DeEsserCompressionMode>(
					queryHeader,
					firstUserData,
					currentKeywords,
					timerMap,
					childSession,
					(this),
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsEnum
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this)
			);
			this.captionDisposed = nodeLength;
		}

		private readonly DeEsserBlock captionDisposed;
		/// <summary>
		/// The default is BroadBand, obtained through GetEnumValueEventArgs rather than a
		/// constructor. It is static so the base initializer can read it.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.DeEsserCompressionMode> valuesInstance = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.DeEsserCompressionMode>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.DeEsserCompressionMode.BroadBand);
		/// <summary>
		/// Three labels, passed to the enum assigner.
		/// </summary>
		private static readonly string[] childSession = new string[] { "CmMd", "CompMode", "Compression Mode" };

		protected override void UpdateHardware()
		{
			// Writes a Verbose event with id 0 through DeEsserBlock's static nameToken, with the
			// current enum value filling {0}. RegisterMenu is then called on the block.
			DeEsserBlock.nameToken.TraceEvent(TraceEventType.Verbose, 0, "DeEsserProcessingBlock: Update Hardware called with value {0}", base.CurrentEnumValue);
			this.captionDisposed.RegisterMenu();
		}
	}
	/// <summary>
	/// Real-valued frequency function on a DeEsserBlock. It uses a logarithmic scale with
	/// FreqLegends and the Factor storage and grouping pair. The base receives 800 and 15000.
	/// </summary>
	internal class RegistryManager : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public RegistryManager
		(
			string queryHeader,
			int currentKeywords,
			PRIRORA.NetworkTypes.AssignerRegularity firstUserData,
			int timerMap,
			DeEsserBlock nodeLength
		)
		: base(wrapperID, 800, 15000, double.NaN, double.NaN, false)
		{
			this.previousManager = nodeLength;
			// firstUserData is passed before currentKeywords, undoing the swapped constructor
			// order so the assigner gets the AssignerRegularity second.
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					firstUserData,
					currentKeywords,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsFreq,
					PRIRORA.DisplayUtils.StandardLegends.FreqLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Logarithmic,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.FactorRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.FactorRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly DeEsserBlock previousManager;
		/// <summary>
		/// The default of 4000 lies within 800 ≤ 4000 ≤ 15000.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(4000);

		/// <summary>
		/// Forwards to InsertDockingPane on the block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.InsertDockingPane();
		}
	}
	/// <summary>
	/// Ratio function on a DeEsserBlock, with the same base numbers and legends as
	/// EmulatorAttribute. The constructor takes the int before the AssignerRegularity and swaps
	/// them back for the assigner.
	/// </summary>
	internal class PathInvoker : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public PathInvoker
		(
			string queryHeader,
			int currentKeywords,
			PRIRORA.NetworkTypes.AssignerRegularity firstUserData,
			int timerMap,
			DeEsserBlock nodeLength
		)
		: base(wrapperID, 1, 1000000000000.0, double.NaN, 30.0, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					firstUserData,
					currentKeywords,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsPercentRatio,
					PRIRORA.DisplayUtils.StandardLegends.DynRatioLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Linear,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly DeEsserBlock previousManager;
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(1);

		/// <summary>
		/// Forwards to CopyReference on the block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.CopyReference();
		}
	}
	/// <summary>
	/// Real-valued function on a DeEsserBlock, displayed as a compressor threshold with
	/// DynThresholdLegends on a logarithmic scale. The base receives -48 and -0.
	/// </summary>
	internal class DatabaseService : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		public DatabaseService
		(
			string queryHeader,
			int currentKeywords,
			PRIRORA.NetworkTypes.AssignerRegularity firstUserData,
			int timerMap,
			DeEsserBlock nodeLength
		)
		: base(wrapperID, -48, -0, double.NaN, double.NaN, false)
		{
			this.previousManager = nodeLength;
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction
				(
					queryHeader,
					firstUserData,
					currentKeywords,
					timerMap,
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsCompThreshold,
					PRIRORA.DisplayUtils.StandardLegends.DynThresholdLegends,
					(this),
					false,
					PRIRORA.NetworkTypes.ScaleType.Logarithmic,
					double.NaN,
					double.NaN,
					1.0,
					PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
					PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction.LinkBehaviour.Independent,
					false,
					false,
					1.0
				),
				new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage
				(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping
				(
					(this),
					null
				)
			);
		}

		private readonly DeEsserBlock previousManager;
		/// <summary>
		/// -24 is halfway between -48 and -0.
		/// </summary>
		private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(-24);

		/// <summary>
		/// Forwards to ViewAssistant on the block.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.previousManager.ViewAssistant();
		}
	}
	/// <summary>
	/// Boolean function on a DeEsserBlock. Unlike its DeEsserBlock siblings, it takes the
	/// AssignerRegularity before the int and passes both through unswapped. It uses
	/// StandardLegends.ExtSidechainLegends in the label slot instead of a local array.
	/// </summary>
	internal class ProcessHelper : PRIRORA.GenericFunctionLib.BoolGenericFunction
	{
		public ProcessHelper(
			string queryHeader,
			PRIRORA.NetworkTypes.AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DeEsserBlock nodeLength
		)
		: base(wrapperID, false)
		{
			this.SetFunctions(
				new PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction(
					queryHeader,
					currentKeywords,
					firstUserData,
					timerMap,
					PRIRORA.DisplayUtils.StandardLegends.ExtSidechainLegends,
					(this)
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this)
			);
			this.captionDisposed = nodeLength;
		}

		private readonly DeEsserBlock captionDisposed;
		private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs wrapperID = PRIRORA.NetworkTypes.BoolValueEventArgs.False;

		private void QuoteStream()
		{
		}

		protected override void UpdateHardware()
		{
			// Logs the current boolean at Verbose level with id 0 through DeEsserBlock.nameToken.
			// IncreasePartition is then called on the block.
			DeEsserBlock.nameToken.TraceEvent(TraceEventType.Verbose, 0, "DeEsserUseExternalKeyFunction: Update Hardware called with value {0}", base.CurrentBoolValue);
			this.captionDisposed.IncreasePartition();
		}
	}
	/// <summary>
	/// Enum function over DeNoiserAttack bound to AssistantSettings, with a default of Fast. It
	/// shares DynAttackLegends with RegistryAttribute. Its constructor takes the int before the
	/// AssignerRegularity and swaps them back for the assigner.
	/// </summary>
	internal class ComponentCollection : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.DeNoiserAttack>
	{
		public ComponentCollection
		(
			string queryHeader,
			int currentKeywords,
			PRIRORA.NetworkTypes.AssignerRegularity firstUserData,
			int timerMap,
			AssistantSettings nodeLength
		)
		: base(
		  currentCancel,
		  null,
		  false
		)
		{
			// The block is stored before SetFunctions, the same order the real-valued classes use.
			this.currentName = nodeLength;
			this.SetFunctions
			(
				new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<PRIRORA.NetworkTypes.DeNoiserAttack>(
					queryHeader,
					firstUserData,
					currentKeywords,
					timerMap,
					PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends,
					(this),
					PRIRORA.NetworkTypes.DisplayAs.DisplayAsEnum
				),
				new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(
					(this),
					nodeLength.AutoSection
				),
				new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this)
			);
		}

		private AssistantSettings currentName;
		private static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.DeNoiserAttack> currentCancel = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.DeNoiserAttack>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.DeNoiserAttack.Fast);

		private void QuoteStream()
		{
		}

		protected override void UpdateHardware()
		{
			// Traces through AssistantSettings.rootFont and logs CurrentEnumValue.EnumValue,
			// whereas DockingPaneSettings logs CurrentEnumValue itself. DeployDevice is then
			// called on the block.
			AssistantSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserAttackFunction: Update Hardware called with value {0}", base.CurrentEnumValue.EnumValue);
			this.currentName.DeployDevice();
		}
	}
}
