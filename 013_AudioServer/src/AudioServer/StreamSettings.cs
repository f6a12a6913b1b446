/*
 * Output-order selector for the ambisonics encoder. It holds an AmbisonicsComponentOrdering value
 * that defaults to AmbisonicChannelNumber. It stores plain snapshots and links grouping to a
 * master. Each change calls the owner's RebuildMenuItem, which casts the value and writes it to
 * the encoder.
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
	
	/// <summary>
	/// Snapshot storage here is not the offset form used by the knobs, because an enum choice has
	/// no offset.
	/// </summary>
	class  StreamSettings : EnumGenericFunction<AmbisonicsComponentOrdering>
	{
		private readonly AspectProvider        rootUserData;
		
		/// <summary>
		/// Also used by AspectProvider.DeleteView as the legend of the cycle switch, so edits here
		/// change that switch's label too.
		/// </summary>
		internal static readonly string[] nextCategory = 
		{
			"Ord",
			"Out Order",
			"Output Order"
		};
		
		/// <summary>
		/// Default value handed to the base class; public, so other code can read the starting
		/// ordering.
		/// </summary>
		public static readonly EnumValueEventArgs<AmbisonicsComponentOrdering> optionsToken = EnumValueEventArgs<AmbisonicsComponentOrdering>.GetEnumValueEventArgs(AmbisonicsComponentOrdering.AmbisonicChannelNumber);
		public StreamSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AspectProvider activeNames)
			: base(optionsToken)
		{
			this.rootUserData = activeNames;
			
			// Storage reads the owner's AutoSection, so the AspectProvider passed in must be
			// non-null.
			SetFunctions(new EnumGenericAssignerFunction<AmbisonicsComponentOrdering>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
			             new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection, null),
			             new LinkToMasterSlaveGenericGrouping(this));
			
		}
		
		#region " Hardware Update Routines "
		
		protected override void UpdateHardware()
		{
			// Update the hardware with the new outputOrder to DSP
			(this.rootUserData as AspectProvider).RebuildMenuItem();
		}
	}
	#endregion
	#endregion
}
