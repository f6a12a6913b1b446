/*
 * Three parameter functions for the expander block: a real-valued threshold, an enum time constant
 * and a boolean external-key switch. Each keeps the ToolbarDictionary passed as activeNames and
 * registers an assigner, snapshot storage and grouping through SetFunctions. On UpdateHardware it
 * calls the ToolbarDictionary method that copies its current value into the DSP process.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using System.Collections.Generic;

namespace AudioServer
{
	internal class IconDesigner : RealGenericFunction
	{
		readonly ToolbarDictionary block;

		public IconDesigner( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ToolbarDictionary activeNames )
			: base( defaultValue, -42d, 0d, double.NaN, double.NaN, excludeFromLinking: false )
		{
			// Must be assigned before SetFunctions, because the storage argument reads
			// block.AutoSection.
			block = activeNames;

			// The threshold is displayed in dBFS on a logarithmic scale, and its storage and
			// grouping are offset variants.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsDbFS, StandardLegends.DynThresholdLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1D, DisplayUnits.DisplayUnitsUnknown ),
				new OffsetRealSnapshotStorageGenericStorage( this, block.AutoSection ),
				new OffsetRelativeMasterSlaveGenericGrouping( this ) );
		}

		/// <summary>
		/// Static initialisers finish before any instance constructor runs, so the base call above
		/// can use this field even though it is declared later.
		/// </summary>
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0d);

		protected override void UpdateHardware() => block.ViewAssistant();
	}

	internal class AssemblyStack : EnumGenericFunction<PrimarySourceExpanderTimeConstant>
	{
		/// <summary>
		/// The default is Medium, and it is handed to the base constructor.
		/// </summary>
		public static readonly EnumValueEventArgs<PrimarySourceExpanderTimeConstant> optionsToken = EnumValueEventArgs<PrimarySourceExpanderTimeConstant>.GetEnumValueEventArgs( PrimarySourceExpanderTimeConstant.Medium );

		readonly ToolbarDictionary block;

		static readonly string[] legends = new string[] { "Time", "Time Constant" };

		public AssemblyStack( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ToolbarDictionary activeNames )
			:base(optionsToken)
		{
			// Set before SetFunctions for the same reason: the storage reads block.AutoSection.
			block = activeNames;

			SetFunctions( new EnumGenericAssignerFunction<PrimarySourceExpanderTimeConstant>( nameToken, reasonCount, syncObjectLength, activeKeywords, legends, this, DisplayAs.DisplayAsEnum ),
				new SnapshotStorageGenericStorage( this, block.AutoSection ),
				new LinkToMasterSlaveGenericGrouping( this ) );
		}

		/// <summary>
		/// Pushes the chosen time constant to the process through the owner.
		/// </summary>
		protected override void UpdateHardware() => block.SavePartition();
	}

	internal class NetworkStack : BoolGenericFunction
	{
		readonly ToolbarDictionary block;

		public NetworkStack( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ToolbarDictionary activeNames )
			:base(BoolValueEventArgs.False)
		{
			block = activeNames;

			SetFunctions( new SwitchGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.ExtSidechainLegends, this ),
				new SnapshotStorageGenericStorage( this, block.AutoSection ),
				new LinkToMasterSlaveGenericGrouping( this ) );
		}

		protected override void UpdateHardware()
		{
			// Copies the switch state into the process's UseExtKey, if a process is allocated.
			block.IncreasePartition();
		}
	}
}
