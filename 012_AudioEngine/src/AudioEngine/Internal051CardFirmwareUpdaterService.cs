/*
 * Tracks the firmware versions of two internal 051 cards and publishes, for each card, a status
 * row comparing its version with a required version. The required version is read once at
 * construction from a text file in the executable's firmware directory. Versions arrive through
 * the handler registered with dspConnections, or are reset to 0 by RefreshState. Both routes go
 * through UpdateFirmwareVersion, which picks the status text and pushes it to that card's version
 * function. The service also owns one update function per card, which reads both versions back
 * through GetFirmwareVersion and RequiredVersion for its log.
 */
using System;
using System.Diagnostics;

using System.IO;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;

using PRIRORA.AudioEngineLib.Connection;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class Internal051CardFirmwareUpdaterService
	{

		internal const string Firmware051Directory = "Firmware051";
		internal const string update051FileName = "Firmware051.cdf";
		private const string fileVersion051FileName = "Firmware051_version.txt";


		internal static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);
		private readonly DspConnections dspConnections;

		private readonly uint fileVersion;
		/// <summary>
		/// Last reported version per card, indexed 0 or 1, where 0 means no version is known yet;
		/// any other index throws.
		/// </summary>
		private readonly uint[] interalFirmwareVersion = new uint[2];
		private readonly Internal051CardFirmwareVersion[] internal051CardFirmwareVersion = new Internal051CardFirmwareVersion[2];
		private readonly Internal051CardFirmwareUpdate[] internal051CardFirmwareUpdate = new Internal051CardFirmwareUpdate[2];

		public Internal051CardFirmwareUpdaterService(DspConnections dspConnections)
		{
			this.dspConnections = dspConnections;
			internal051CardFirmwareVersion[0] = new Internal051CardFirmwareVersion(0);
			internal051CardFirmwareVersion[1] = new Internal051CardFirmwareVersion(1);

			internal051CardFirmwareUpdate[0] = new Internal051CardFirmwareUpdate(0, this, this.dspConnections);
			internal051CardFirmwareUpdate[1] = new Internal051CardFirmwareUpdate(1, this, this.dspConnections);

			// Read only here, so a later change to the version file is not seen by this instance;
			// a result of 0 makes every card with a known version report the missing update file.
			fileVersion = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, Firmware051Directory, fileVersion051FileName));

			this.dspConnections.RegisterEvent(
				67,
				new FormCollection(RemoteConnectionAmpliferSensFileRequest));
		}



		public void RefreshState()
		{
			// Resetting to 0 makes SendToDisplays send an empty version list for each card until a
			// new version is reported.
			UpdateFirmwareVersion(0, 0);
			UpdateFirmwareVersion(1, 0);
		}

		public uint GetFirmwareVersion(int index)
		{
			return interalFirmwareVersion[index];
		}

		public uint RequiredVersion
		{
			get { return fileVersion; }
		}

		private void UpdateFirmwareVersion(int index, uint version)
		{
			interalFirmwareVersion[index] = version;

			// Checks run in order: unknown current version, then missing required version, then
			// equality. For example, current 5 with required 5 reports up to date, while current 4
			// with required 5 offers the update with a flashing icon. With a current version of 0,
			// SendToDisplays sends an empty list, so only the clearing takes effect.
			if (interalFirmwareVersion[index] == 0)
			{
				internal051CardFirmwareVersion[index].SendToDisplays(
					string.Empty,
					interalFirmwareVersion[index],
					fileVersion,
					"Error: No current version",
					false);
			}
			else if (fileVersion == 0)
			{
				internal051CardFirmwareVersion[index].SendToDisplays(
					string.Format("Internal 051 Card {0}", index + 1),
					interalFirmwareVersion[index],
					fileVersion,
					"Error: Missing update file",
					false);
			}
			else if (interalFirmwareVersion[index] == fileVersion)
			{
				internal051CardFirmwareVersion[index].SendToDisplays(
					string.Format("Internal 051 Card {0}", index + 1),
					interalFirmwareVersion[index],
					fileVersion,
					"Up to date",
					false);
			}
			else
			{
				internal051CardFirmwareVersion[index].SendToDisplays(
					string.Format("Internal 051 Card {0}", index + 1),
					interalFirmwareVersion[index],
					fileVersion,
					"Press and hold button to start update (refer to install notes)",
					true);
			}
		}

		private void RemoteConnectionAmpliferSensFileRequest(AmpliferFormatException ampliferFormatException)
		{
			// Messages from connections other than the active one are ignored, and the single
			// reported value is applied to both cards.
			if (dspConnections.MessageSourceIsActiveConnection(ampliferFormatException.Source))
			{
				UpdateFirmwareVersion(0, ampliferFormatException.GetSringValue());
				UpdateFirmwareVersion(1, ampliferFormatException.GetSringValue());
			}
		}

		private static uint ReadRequiredVersion(string filename)
		{
			// The first line is a heading and the second line holds the version as a decimal uint.
			// A missing second line, or update file access being off, gives 0 without a trace. An
			// unreadable file or a line that is not a valid uint, including overflow, is traced as
			// an error and also gives 0.
			uint version = 0;

			if (ProcessUtil.AccessUpdateFiles)
			{
				try
				{
					using (StreamReader reader = new StreamReader(filename))
					{
						// Discard heading
						reader.ReadLine();

						string firmwareVersion = reader.ReadLine();
						if (firmwareVersion != null)
							version = UInt32.Parse(firmwareVersion);
					}
				}
				catch (Exception e)
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '" + filename + "' failed with '" + e.Message + "'");
				}
			}

			return version;
		}
	}
}
