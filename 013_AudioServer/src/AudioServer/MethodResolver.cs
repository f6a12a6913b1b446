/*
 * Front/rear zoom control for a DeploymentContext: a knob from -100 to 100 with a default of 0,
 * displayed as HeadphoneLevel, with three legends from short to long. Each change calls the
 * context's RebuildConfig.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class MethodResolver : RealGenericFunction
	{
		private readonly DeploymentContext       currentPath;
		
		static readonly string[] nextUri =  
		{  
			"Zoom",
			"F/R Zoom",
			"Front/Rear Zoom"
		};
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
		public MethodResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DeploymentContext activeNames)
			: base(logEnabled, -100.0, 100.0)
		{
			this.currentPath = activeNames;
			
			// Groups through LinkToMasterSlaveGenericGrouping instead of the offset-relative form
			// used by the angle knobs; storage still reads the context's AutoSection.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.HeadphoneLevel, nextUri, this, false),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new LinkToMasterSlaveGenericGrouping(this));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// RebuildConfig takes no arguments, so no value is passed on.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.currentPath.RebuildConfig();
		}
		
		#endregion
	}
}
