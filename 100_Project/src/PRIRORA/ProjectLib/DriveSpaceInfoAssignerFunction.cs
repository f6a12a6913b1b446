using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using System;

namespace PRIRORA.ProjectLib
{
	/// <summary>
	/// An Assigner Function which sends drive space information to the displays whenever it changes.
	/// </summary>
	public class DriveSpaceInfoAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// Subscribes before the forced update, so the first drive-space value is not missed.
		/// </summary>
		public DriveSpaceInfoAssignerFunction(string name)
			: base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			FileSystemFuncs.DiskMgr.DriveSpaceChanged += OnDriveSpaceChanged;

			// Trigger an update now
			FileSystemFuncs.DiskMgr.UpdateDriveSpace(true);
		}

		private void OnDriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs e)
		{
			try
			{
				// Errors while sending are written to the console so they do not reach the code
				// raising the event.
				SendToDisplays(e);
			}
			catch (Exception ex)
			{
				Console.WriteLine("OnDriveSpaceChanged: Exception {0}", ex);
			}
		}

		protected override void Input(ValueEventArgs e)
		{
			// Doesn't handle any inputs.
		}
	}
}
