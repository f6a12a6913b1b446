/*
 * Reports the version state of a D120 sound card and exports its firmware file to a removable
 * drive. The constructor reads the required version from the version file next to the executable
 * and shows "Not connected" until IncreaseDeployment supplies the hardware variant and current
 * version. IncreaseDeployment compares the current version with the required one to choose the
 * status text and whether updating is offered. The nested VersionFunction carries that status to
 * displays, and ExportFunction copies the firmware whenever it receives input.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class NetworkStack : DspSoundCardFirmwareUpdater
    {
		private const string ExportDir = @"Firmware\D120";
		private const string FirmwareDir = "Firmware120";
		private const string FirmwareFile = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
		private const string VersionFile = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";
		private uint requiredVersion;

		private readonly VersionFunction versionFunction;

		private readonly ExportFunction exportFunction;

		private readonly string dspDisplayName;

		public NetworkStack( string prefix, string dspDisplayName )
		{
			this.dspDisplayName = dspDisplayName;

			CurrentVersion = 0;

			HardwareVariant = DspSoundCardHardwareVariant.Unknown;

			// A missing or unreadable file leaves RequiredVersion at zero, which
			// IncreaseDeployment reports as a missing update file.
			ReadRequiredVersions();
			
			versionFunction = new VersionFunction( prefix, this );

			versionFunction.SetVersion( string.Empty, string.Empty, "Error: Not connected", false );
			
			exportFunction = new ExportFunction( prefix, this );
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "Dsp120CardFirmwareUpdater", SourceLevels.Information );

		private uint RequiredVersion
		{
			get { return requiredVersion; }

			set { requiredVersion = value; }
		}

		private string DspDisplayName
		{
			get { return dspDisplayName; }
		}

		internal override void IncreaseDeployment( DspSoundCardHardwareVariant hardwareVariant, uint currentVersion )
		{
			HardwareVariant = hardwareVariant;

			CurrentVersion = currentVersion;

			// Checks run in a fixed order, so an unsupported variant reports "No current version"
			// even when the update file is missing.
			if ( hardwareVariant != DspSoundCardHardwareVariant.Mk2_120 )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0,
						DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription() );

				versionFunction.SetVersion( string.Empty, string.Empty, "Error: No current version", false );

				return;
			}
			
			if ( RequiredVersion == 0 )
			{
				versionFunction.SetVersion( string.Empty, string.Empty, "Error: Missing update file", false );

				return;
			}

			// Zero and one are both treated as no version, so neither is ever compared with the
			// required version.
			if ( 0 == CurrentVersion || 1 == CurrentVersion )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0,
						DspDisplayName + " 120 card firmware current version is missing: " + CurrentVersion );

				versionFunction.SetVersion( string.Empty, string.Empty, "Error: No current version", false );

				return;
			}

			var currentText = CurrentVersion.ToString( CultureInfo.InvariantCulture );

			var requiredText = RequiredVersion.ToString( CultureInfo.InvariantCulture );

			if ( CurrentVersion == RequiredVersion )
			{
				versionFunction.SetVersion( currentText, requiredText, "Up to date", false );
				
				return;
			}
			
			// Only a nonzero mismatch reaches here, e.g. current 5 and required 7 show "5" and "7"
			// with the export button enabled.
			versionFunction.SetVersion( currentText, requiredText, "Press and hold button to export update file", true );
		}

		/// <summary>
		/// Any connection loss resets the display to an error with no versions and the update
		/// disabled.
		/// </summary>
		internal override void RegisterAssistant() // connection lost
		{
			versionFunction.SetVersion( string.Empty, string.Empty, "Error: Connection lost", false );
		}

		private void ReadRequiredVersions()
		{
			RequiredVersion = 0;

			// Without update-file access the file is not read and RequiredVersion stays zero.
			if ( PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles )
			{
				string fileName = Path.Combine( ProcessUtil.ExecutableDirectory, FirmwareDir, VersionFile );

				try
				{
					using ( var sr = new StreamReader( fileName ) )
					{
						sr.ReadLine(); // first line is the version string - old format

						string line = sr.ReadLine();

						// A file with fewer than two lines keeps zero; a non-numeric second line
						// throws in uint.Parse before the assignment, so the catch below leaves
						// zero as well.
						if ( line != null )
						{
							// second line is the version number - new format
							RequiredVersion = uint.Parse( line );
						}
					}
				}
				catch ( Exception exception )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'",
							fileName, exception.Message );
				}
			}
		}

		private sealed class VersionFunction : AssignerFunction
		{
			private readonly NetworkStack owner;

			public VersionFunction( string prefix, NetworkStack owner )
				: base( prefix + "Dsp120CardVersionData", AssignerRegularity.Any, 0, 0, DisplayAs.VersionList, null,
					InputValidity.Optional, OutputValidity.Valid )
			{
				this.owner = owner;
			}

			public void SetVersion( string currentVersion, string requiredVersion, string status, bool isUpdate )
			{
				// Each call replaces the display with a one-entry list labelled from the owner's
				// display name plus " 120 Card".
				var versionList = new VersionListValueEventArgs( new[]
					{
						new VersionData( owner.DspDisplayName + " 120 Card",
								currentVersion,
								requiredVersion,
								status,
								isUpdate,
								"Update" )
					} );

				SendToDisplays( versionList );
			}

			/// <summary>
			/// Incoming values are ignored; the function only sends to displays.
			/// </summary>
			protected override void Input( ValueEventArgs e )
			{
			}
		}

		private sealed class ExportFunction : AssignerFunction
		{
			private readonly NetworkStack owner;

			public ExportFunction( string prefix, NetworkStack owner )
				: base( prefix + "Dsp120CardFirmwareUpdate", AssignerRegularity.Any, 0, 0, DisplayAs.FirmwareUpdate, null,
					InputValidity.Valid, OutputValidity.Valid )
			{
				this.owner = owner;
			}

			protected override void Input( ValueEventArgs e )
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, "User requested D120 card firmware export." );

				ShowProgress( true, "Beginning D120 firmware export" );

				// Only the first removable drive found is used.
				var drive = DriveInfo.GetDrives().FirstOrDefault( info => info.DriveType == DriveType.Removable );

				if ( drive == null )
				{
					ShowProgress( false, "Could not find a removable drive to export to" );

					return;
				}

				// The destination includes the required version as a folder, e.g. version 42 gives
				// a folder named 42 under the export root's Firmware\D120, with the .pof file
				// inside.
				try
				{
					// destination path
					var destinationDir = Path.Combine( drive.Name, SystemFilePaths.ProductExportRootDirName, ExportDir, owner.RequiredVersion.ToString( CultureInfo.InvariantCulture ) );
					// create directory if needed
					if ( !Directory.Exists( destinationDir ) )
					{
						Directory.CreateDirectory( destinationDir );
					}

					// source path
					string sourceFile = Path.Combine( ProcessUtil.ExecutableDirectory, FirmwareDir, FirmwareFile );

					// destination file
					string destinationFile = Path.Combine( destinationDir, FirmwareFile );
					
					// delete existing if needed
					if ( File.Exists( destinationFile ) )
					{
						// An existing copy is deleted first because File.Copy without overwrite
						// throws when the destination exists.
						File.Delete( destinationFile );
					}

					File.Copy( sourceFile, destinationFile );
					
					// Only success reports 100 percent; every exit after the start sends busy set
					// to false.
					ShowProgress( false, "Firmware export finished", 100 );
				}
				catch ( Exception exception )
				{
					ShowProgress( false, "Firmware export failed" );

					traceSource.TraceEvent( TraceEventType.Error, 0, "Could not export firmware with {0}", exception );
				}
			}

			private void ShowProgress( bool busy, string message, int percent = 0 )
			{
				SendToDisplays( new ProgressPopupValueEventArgs( busy, message, percent ) );
			}
		}
    }
}
