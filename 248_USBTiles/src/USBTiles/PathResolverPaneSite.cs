using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	 /// <summary>
	 /// Switch function that calibrates the faders in the background.
	 /// </summary>
	 [ExcludeFromCodeCoverage]
	 internal class PathResolverPaneSite : DiskFactory
	 {
		private bool readyToCalibrate = true;
		private readonly ConnectionTokenPaneSite faderController;

		#region Local helper methods
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", true);

		protected override void UpdateHardware()
		{
			if (readyToCalibrate)
			{
				// Cleared before the task starts so repeated hardware updates cannot queue
				// overlapping calibrations.
				readyToCalibrate = false;
				// Runs in the background so the hardware update does not wait for calibration.
				System.Threading.Tasks.Task.Factory.StartNew(CalibrateFaders);
			}
		}
         
		private void CalibrateFaders()
		{
			try
			{
				Utils.ControlProviderPaneSite.CloseConfig("CalibrateFadersSwitchFunction");
				faderController.FreeToolbar();
				faderController.DeleteEmulator();
				// Re-armed here on success, and in the catch below after an exception.
				readyToCalibrate = true;
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", e);
				readyToCalibrate = true;
			}
			finally
			{
				// Runs whether calibration succeeds or fails, pairing with the CloseConfig call
				// above.
				Utils.ControlProviderPaneSite.DisableNode();
			}
		}

		#endregion

		//===========================================================================
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="childHandler">Adjusted to set the Control Type</param>
		/// <param name="sessionPosition">Base control position of the DUG</param>
		/// <param name="idInstance">Base unique id of the DUG</param>
		/// <param name="userDataAvailable">Container control position of the DUG</param>
		/// <param name="containerInstance">parent control</param>
      public PathResolverPaneSite(string childHandler, PRIRORA.NetworkTypes.AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ConnectionTokenPaneSite containerInstance) : base(BoolValueEventArgs.False) 
		{
			UnregisterTextFile(new NetworkToken(childHandler, sessionPosition, idInstance, userDataAvailable, new[] { "Cal" }, this), new ControlEventArgs(this), new XmlFileSet(this));

			// Save parent control
			faderController = containerInstance;
        }
      
      #endregion
   }
}
