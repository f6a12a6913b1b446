/*
 * Reports firmware versions for the six D124 cards on one DSP connection and offers a single
 * export of the D124 firmware to a removable drive. The required version is read once in the
 * constructor. Each version message from the connection then carries one current version per card,
 * which OnVersionMessage turns into a status line for that card's CardVersionFunction. The export
 * function is held in a static field, so every OptionsSettings instance shares the one created
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class OptionsSettings
    {
		private const string FirmwareDir = "Firmware124"; //dir
		private const string VersionFile = "Firmware124_version.txt"; //file
		private const string FirmwareFile = "Firmware124.pof"; 
		private const int CardCount = 6;// number of cards supported

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

		private readonly uint requiredVersion;

		private readonly string displayName;

		/// <summary>
		/// Static and created only while null, so only the first instance builds it; its name
		/// carries no per-connection prefix.
		/// </summary>
		private static FirmwareExportFunction exportFunction;

		private readonly CardVersionFunction[] versionFunctions = new CardVersionFunction[ CardCount ];

		public OptionsSettings( Connection connection )
		{
			requiredVersion = ReadRequiredVersion();

			displayName = connection.DisplayName;

			foreach ( int index in Enumerable.Range( 0, CardCount ) )
			{
				// Each card function is named from the redundancy rank and given its slot index,
				// so the six entries for a connection differ only by index.
				versionFunctions[ index ] = new CardVersionFunction( connection.DspRedundancyRank.ToString(), index, this );
			}

			if ( exportFunction == null )
			{
				exportFunction = new FirmwareExportFunction();
			}

			// The handler is registered last, after the required version and card functions it
			// uses exist.
			connection.CloneForm( 63, new Connection.QueueToken( OnVersionMessage ) );
		}

		private void OnVersionMessage( ActivityInvoker message )
		{
			foreach ( int index in Enumerable.Range( 0, CardCount ) )
			{
				// Each card's version is read before the branches, so the message position
				// advances by one value per card whatever status is shown.
				uint currentVersion = message.CleanDisk(); // current version

				// A missing required version takes priority, and the current version is still
				// shown.
				if ( requiredVersion == 0 )
				{
					versionFunctions[ index ].SetVersion( currentVersion.ToString(), "", "Error: Missing update file", false );
				}
				else if ( currentVersion == 0 )
				{
					// A zero current version clears that card's entry instead of showing a status.
					versionFunctions[ index ].ClearVersion();
				}
				else
				{
					// For example, current 3 and required 4 give "Update required" with the update
					// flag set, while 4 and 4 give "Up to date".
					bool isUpdate = ( currentVersion != requiredVersion );

					string status = isUpdate ? "Update required (refer to install notes)" : "Up to date";

					versionFunctions[ index ].SetVersion( currentVersion.ToString(), requiredVersion.ToString(), status, isUpdate );
				}
			}
		}

		private static uint ReadRequiredVersion()
		{
			uint version = 0;

			if ( PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles )
			{
				string fileName = Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDir, VersionFile );

				try
				{
					using ( var sr = new StreamReader( fileName ) )
					{
						sr.ReadLine(); // first line is the version string - old format

						string line = sr.ReadLine();

						// Fewer than two lines leaves zero, as does having no update-file access.
						if ( line != null )
						{
							// second line is the version number - new format
							version = UInt32.Parse( line );
						}
					}
				}
				catch ( Exception exception )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
							fileName, exception.Message );
					version = 0;
				}
			}

			return version;
		}

		private class CardVersionFunction : AssignerFunction
		{
			private readonly OptionsSettings owner;

			public CardVersionFunction( string prefix, int index, OptionsSettings owner )
				: base( prefix + "DspD124CardVersionData", AssignerRegularity.Any, AssignerRegularity.Any.Min(), index, DisplayAs.VersionList, null,
					InputValidity.Optional, OutputValidity.Valid )
			{
				this.owner = owner;
			}

			public void ClearVersion()
			{
				SendToDisplays( new VersionListValueEventArgs() );
			}

			public void SetVersion( string currentVersion, string requiredVersion, string status, bool isUpdate )
			{
				// The label adds one to Index, e.g. display name X and Index 2 give "X D124 Card
				// 3".
				var versionList = new VersionListValueEventArgs( new[]
					{
						new VersionData( string.Format( "{0} {1} {2}", owner.displayName, "D124 Card", Index + 1 ),
								currentVersion,
								requiredVersion,
								status,
								isUpdate,
								"Update" )
					} );

				SendToDisplays( versionList );
			}

			protected override void Input( ValueEventArgs e )
			{
			}
		}

		private class FirmwareExportFunction : AssignerFunction
		{
			private const string ExportDir = @"Firmware\D124";

			public FirmwareExportFunction()
				: base( "D124CardFirmwareUpdate", AssignerRegularity.Any, AssignerRegularity.Any.Min(), 0, DisplayAs.FirmwareUpdate, null,
					InputValidity.Valid, OutputValidity.Valid )
			{
			}

			protected override void Input( ValueEventArgs e )
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, "User requested D124 card firmware export." );

				ShowProgress( true, "Beginning D124 firmware export" );

				var drive = DriveInfo.GetDrives().FirstOrDefault( info => info.DriveType == DriveType.Removable );

				if ( drive == null )
				{
					ShowProgress( false, "Could not find a removable drive to export to" );

					return;
				}

				try
				{
					// destination path
					string destinationDir = Path.Combine( drive.Name, SystemFilePaths.ProductExportRootDirName, ExportDir );

					// create directory if needed
					if ( !Directory.Exists( destinationDir ) )
					{
						Directory.CreateDirectory( destinationDir );
					}

					// source path
					string sourceFile = Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDir, FirmwareFile );

					// destination file
					string destinationFile = Path.Combine( destinationDir, FirmwareFile );

					// delete existing if needed
					if ( File.Exists( destinationFile ) )
					{
						// Deleting first lets File.Copy, which does not overwrite, succeed on a
						// repeated export.
						File.Delete( destinationFile );
					}

					File.Copy( sourceFile, destinationFile );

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
