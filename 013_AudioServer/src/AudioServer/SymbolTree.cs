/*
 * Output-normalisation selector for the ambisonics encoder. It holds an AmbisonicsNormalisation
 * value that defaults to SemiNormalised3D. It stores plain snapshots and links grouping to a
 * master. Each change calls the owner's CleanDirectory, which casts the value and writes it to the
 * encoder.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.Severity;

namespace AudioServer
{
	#region " Manager Class "
	
	class  SymbolTree : EnumGenericFunction<AmbisonicsNormalisation>
	{
		private readonly AspectProvider        rootUserData;
		
		/// <summary>
		/// Also used by AspectProvider.DeleteView as the legend of the normalisation cycle switch,
		/// so edits here change that switch's label too.
		/// </summary>
		internal static readonly string[] nextCategory = 
		{
			"Norm",
			"Out Norm",
			"Output Norm"
		};
		
		/// <summary>
		/// Default value handed to the base class; public, so other code can read the starting
		/// normalisation.
		/// </summary>
		public static readonly EnumValueEventArgs<AmbisonicsNormalisation> optionsToken = EnumValueEventArgs<AmbisonicsNormalisation>.GetEnumValueEventArgs(AmbisonicsNormalisation.SemiNormalised3D);
		public SymbolTree(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AspectProvider activeNames)
			: base(optionsToken)
		{
			this.rootUserData = activeNames;
			
			// Storage reads the owner's AutoSection, so the AspectProvider passed in must be
			// non-null.
			SetFunctions(new EnumGenericAssignerFunction<AmbisonicsNormalisation>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
			             new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection, null),
			             new LinkToMasterSlaveGenericGrouping(this));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// CleanDirectory does nothing while no encoder is allocated, so a change made before
		/// allocation stays only in the control.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Update the hardware with the new outputNormalisation to DSP
			(this.rootUserData as AspectProvider).CleanDirectory();
		}
	}
	#endregion
	#endregion
}
