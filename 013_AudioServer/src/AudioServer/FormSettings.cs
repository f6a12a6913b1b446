/*
 * Roll control for a NetworkTable: a real-valued knob from -180 to 180 with a default of 0, shown
 * as an angle under the legend "Roll". Each change calls the table's UpdateRoll.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class FormSettings : RealGenericFunction
	{
		private readonly NetworkTable            currentPath;
		
		static readonly string[] nextUri =  
		{  
			"Roll"
		};
		
		private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
		public FormSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTable activeNames)
			: base(logEnabled, -180.0, 180.0)
		{
			this.currentPath = activeNames;
			
			// Reads the table's AutoSection for offset snapshot storage, so the table passed in
			// must be non-null; grouping uses the offset-relative master/slave form.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsAngle, nextUri, this, false),
			             new OffsetRealSnapshotStorageGenericStorage(this, this.currentPath.AutoSection, null),
			             new OffsetRelativeMasterSlaveGenericGrouping(this, null));
			
		}
		
		#region " Hardware Update Routines "
		
		/// <summary>
		/// No value is passed on: UpdateRoll takes no arguments.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.currentPath.UpdateRoll();
		}
		
		#endregion
	}
}
