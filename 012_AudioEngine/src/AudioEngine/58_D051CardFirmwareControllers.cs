/*
 * Tracks firmware versions of the external 051 cards, one AssistantDesigner per Blacklight port,
 * each owning a lower and an upper NetworkService. DiskQueue's constructor reads the required
 * single and twin firmware versions from version files beside the executable. It then builds the
 * per-port array and subscribes to the push handler's status event. Each status event is routed by
 * card index to its port, which forwards it to both card objects, and DeleteClient clears every
 * card's display.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class AssistantDesigner
	{
		internal enum StoreProvider
		{
			parentName = 1,
			lastSyncObject = 2
		}

		/// <summary>
		/// Index 0 holds the StoreProvider.parentName card, which NetworkService reports from the
		/// lower version. Index 1 holds the lastSyncObject card, reported from the upper version of
		/// a double card.
		/// </summary>
		internal NetworkService[] parentName;

		public AssistantDesigner(int blacklightPortIndex)
		{
			BlacklightPortIndex = blacklightPortIndex;
			parentName = 
				new []
					{
						new NetworkService(BlacklightPortIndex, StoreProvider.parentName),
						new NetworkService(BlacklightPortIndex, StoreProvider.lastSyncObject)
					};
		}

		public int BlacklightPortIndex
		{
			get;
			private set;
		}

		public void SearchDevice(BlacklightStatusEventArgs statusArgs)
		{
			// Both cards see every status, and each NetworkService decides from DeviceType and its
			// own CardIndex whether to show a version or clear itself.
			foreach (var card in parentName) card.ViewConnection(statusArgs);
		}

		internal void AllocateTemplate()
		{
			foreach (var card in parentName) card.ListBookmark();
		}
	}

	internal class DiskQueue
	{
		// paths relative to executable location
		// Firmware
		public const string parentName = "Firmware051"; // files common to single and double cards
		public const string lastSyncObject = "Firmware051_version.txt";
		// FirmwareTwin
		public const string nextWrapper = "Firmware051Twin"; // files common to double card only
		public const string containerSet = "Firmware051Twin_version.txt";
		// files
		public const string previousNode = "Firmware051.cdf";
		public const string optionsPosition = "Firmware051Twin.cdf";

		private readonly AssistantDesigner[] blacklightCards;

		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("External051CardFirmwareController", SourceLevels.Verbose);

		private static uint requiredVersion051;
		private static uint requiredVersion051Twin;

		public DiskQueue (BlacklightStatusPushHandler statusPushHandler)
		{
			// The required versions are static, so they are read again on each construction; a
			// value of 0 means the file could not be used.
			RequiredVersion051 = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, parentName, lastSyncObject));
			RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, nextWrapper, containerSet));
			int numOfBlacklights = AssignerRegularityHelper.NumRegulars(AssignerRegularity.SingleRegularSixteenWepped);
			blacklightCards = new AssistantDesigner[numOfBlacklights];
			for (int blacklightCardCtr = 0; blacklightCardCtr < numOfBlacklights; ++blacklightCardCtr)
				blacklightCards[blacklightCardCtr] = new AssistantDesigner(blacklightCardCtr);
			statusPushHandler.BlacklightStatusChanged += OnBlacklightStatusChanged;
		}

		public static uint RequiredVersion051
		{
			get
			{
				return requiredVersion051;
			}
			private set { requiredVersion051 = value; }
		}

		public static uint RequiredVersion051Twin
		{
			get
			{
				return requiredVersion051Twin;
			}
			private set { requiredVersion051Twin = value; }
		}

		private void OnBlacklightStatusChanged(object sender, BlacklightStatusEventArgs statusArgs)
		{
			var blacklightCardIndex = statusArgs.BlacklightCardIndex;
			// Indexes at or past the array length are logged and dropped rather than routed.
			if (blacklightCardIndex < blacklightCards.Length)
				blacklightCards[blacklightCardIndex].SearchDevice(statusArgs);
			else Log.TraceEvent(TraceEventType.Error, 0,
					"External051CardFirmwareController - blacklight port index {0} out of range", 
					blacklightCardIndex);
		}

		private static uint ReadRequiredVersion(string versionFilePath)
		{
			// 0 is returned when update files are not accessible, the file is missing or
			// unreadable, it has fewer than two lines, or the second line is not a uint. Parse and
			// IO exceptions are logged and swallowed.
			uint requiredFirmwareVersion = 0;
			if (ProcessUtil.AccessUpdateFiles)
			{
				try
				{
					using (var sr = new StreamReader(versionFilePath))
					{
						// first line is the firmware name
						sr.ReadLine();
						var line = sr.ReadLine();
						if (line != null) requiredFirmwareVersion = uint.Parse(line);
					}
				}
				catch (Exception e)
				{
					Log.TraceEvent(TraceEventType.Error, 0,
						"ReadRequiredVersion: file '{0}' failed with '{1}'", versionFilePath, e.Message);
				}
			}
			return requiredFirmwareVersion;
		}

		internal void DeleteClient()
		{
			foreach (var card in blacklightCards) card.AllocateTemplate();
		}
	}
}
