/*
 * Gain knob for the ambisonics encoder: it runs from -32 to 32 with a default of 0, is displayed
 * as a gain and uses the shared standard gain legends.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class SelectionService : RealGenericFunction
	{
		private readonly AspectProvider          currentPath;
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
		public SelectionService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AspectProvider activeNames)
			: base(logEnabled, -32.0, 32.0)
		{
			this.currentPath = activeNames;
			
			// Storage reads the owner's AutoSection, so the AspectProvider passed in must be
			// non-null when this runs.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, PRIRORA.DisplayUtils.StandardLegends.GainLegends, this, false),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new OffsetRelativeMasterSlaveGenericGrouping(this, null));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// Hands each change to PublishConfig, which runs the value through DBToGain and skips it
		/// while no encoder is allocated.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.currentPath.PublishConfig();
		}
		
		#endregion
	}
}
