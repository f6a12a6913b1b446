/*
 * HF balance control for a DeploymentContext: a knob from -3 to 3 with a default of 0, displayed
 * as Gain3dB20dB under three legends. Each change calls the context's GenerateComponent.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class ProjectStack : RealGenericFunction
	{
		private readonly DeploymentContext       currentPath;
		
		static readonly string[] nextUri =  
		{  
			"HF",
			"HF Bal",
			"HF Balance"
		};
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
		public ProjectStack(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DeploymentContext activeNames)
			: base(logEnabled, -3.0, 3.0)
		{
			this.currentPath = activeNames;
			
			// Groups through LinkToMasterSlaveGenericGrouping rather than the offset-relative
			// form; storage reads the context's AutoSection, so the context must be non-null.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.Gain3dB20dB, nextUri, this, false),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new LinkToMasterSlaveGenericGrouping(this));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// GenerateComponent takes no arguments, so no value is passed on.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.currentPath.GenerateComponent();
		}
		
		#endregion
	}
}
