/*
 * Elevation knob for the ambisonics encoder: it runs from -90 to 90 with a default of 0 and is
 * shown as an angle under the legends "El", "Elvtn" and "Elevation".
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class OptionsDictionary : RealGenericFunction
	{
		private readonly AspectProvider          currentPath;
		
		static readonly string[] nextUri =  
		{  
			"El",
			"Elvtn",
			"Elevation"
		};
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
		public OptionsDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AspectProvider activeNames)
			: base(logEnabled, -90.0, 90.0)
		{
			this.currentPath = activeNames;
			
			// Storage reads the owner's AutoSection, so the AspectProvider passed in must be
			// non-null when this runs.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsAngle, nextUri, this, false),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new OffsetRelativeMasterSlaveGenericGrouping(this, null));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// Hands each change to DeployAssembly, which converts the degrees to radians and does
		/// nothing while no encoder is allocated.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.currentPath.DeployAssembly();
		}
		
		#endregion
	}
}
