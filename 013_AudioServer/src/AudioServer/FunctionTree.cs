/*
 * Distance control owned by an AspectProvider: a real-valued knob from 0.1 to 10 with a default of
 * 1.0. It uses a logarithmic scale and the legends "Dist" and "Distance".
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class FunctionTree : RealGenericFunction
	{
		private readonly AspectProvider          currentPath;
		
		static readonly string[] nextUri =  
		{  
			"Dist",
			"Distance"
		};
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(1.0);
		public FunctionTree(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AspectProvider activeNames)
			: base(logEnabled, 0.1, 10.0)
		{
			this.currentPath = activeNames;
			
			// Passes ScaleType.Logarithmic to the knob, unlike the other real controls; storage
			// reads the owner's AutoSection, so the owner must be non-null.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsAngle, nextUri, this, false, ScaleType.Logarithmic),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new OffsetRelativeMasterSlaveGenericGrouping(this, null));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// Empty body: changes are kept in snapshots and grouping, but no call goes to the owner.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
		
		#endregion
	}
}
