/*
 * Presents the firmware state of one 051 card slot, lower or upper, on a version display.
 * ViewConnection receives a Blacklight status and picks the firmware file and required version for
 * a single or double card. ReduceBuilder then compares the reported version against that required
 * version to choose the status text and whether to prompt for an update. No card, a DanteExternal
 * card, or a single card seen by the upper slot clears the display through ListBookmark.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class NetworkService
	{
		private static readonly TraceSource Log =
			new SeverityTraceSource("External051Card");

		private readonly ControlContext versionDisplay;

		public NetworkService(int blacklightPortIndex, AssistantDesigner.StoreProvider cardIndex)
		{
			BlacklightPortIndex = blacklightPortIndex;
			CardIndex = cardIndex;

			new SolutionContext(this);
			versionDisplay = new ControlContext(this);
			// The display starts cleared until the first status arrives.
			ListBookmark();
		}

		public string FullFilePath
		{
			get;
			private set;
		}

		public uint CurrentVersion
		{
			get;
			private set;
		}

		public uint RequiredVersion
		{
			get;
			private set;
		}

		public int BlacklightPortIndex
		{
			get;
			private set;
		}

		public AssistantDesigner.StoreProvider CardIndex
		{
			get;
			private set;
		}

		public void ReduceBuilder(string cardName, uint currentVersion, uint requiredVersion)
		{
			CurrentVersion = currentVersion;
			// A required version of 0 comes from an unusable version file and wins over any
			// comparison. Current 12 with required 0 shows the missing-file error, 12 against 12
			// is up to date, and 11 against 12 sets the update flag.
			if (requiredVersion == 0)
				versionDisplay.CloneTeltanexAndClearCommand(cardName, CurrentVersion, requiredVersion,
																"Error: Missing update file", false);
			else
			{
				if (CurrentVersion == requiredVersion)
					versionDisplay.CloneTeltanexAndClearCommand(cardName, CurrentVersion, requiredVersion, "Up to date", false);
				else
					// set the version data including update patch prompt
					versionDisplay.CloneTeltanexAndClearCommand(cardName,	CurrentVersion, requiredVersion,
																	"Press and hold button to start update (refer to install notes)", true); 
			}
		}

		internal void ListBookmark()
		{
			versionDisplay.ConnectSymbolAndClearCommand();
		}

		public void ViewConnection(BlacklightStatusEventArgs statusArgs)
		{
			switch (statusArgs.DeviceType)
			{
                // Device types without a case leave the display and the properties unchanged.
                default:
					return;
				case BlacklightDeviceType.None:
					ListBookmark();
					break;
				case BlacklightDeviceType.Single:
					// set the path and version
					FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051.cdf");
					RequiredVersion = DiskQueue.RequiredVersion051;
					// A single card only has a lower part, so only the parentName slot shows a
					// version, named with the port index alone.
					switch (CardIndex)
					{
                        default:
                            return;
                        case AssistantDesigner.StoreProvider.parentName:
                            var lower051 = statusArgs.LowerVersion;
                            ReduceBuilder($"{"BLII/MADI Concentrator 051 Card "}{BlacklightPortIndex}", lower051, RequiredVersion);
                            break;
						case AssistantDesigner.StoreProvider.lastSyncObject:
							Log.TraceEvent (TraceEventType.Error, 0,
								"SetDeviceType - a BlacklightDeviceType.Single cannot have an upper card index");
							ListBookmark();
							break;
					}
					break;
				case BlacklightDeviceType.DoubleCard:
					// set the path and version
					FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin.cdf");
					RequiredVersion = DiskQueue.RequiredVersion051Twin;
					switch (CardIndex)
					{
						default:
							return;
						case AssistantDesigner.StoreProvider.parentName:
							// For port 3 the two halves get names ending in 3a and 3b, reading
							// LowerVersion and UpperVersion respectively.
							ReduceBuilder($"{"BLII/MADI Concentrator 051 Card "}{BlacklightPortIndex}{"a"}", 
								statusArgs.LowerVersion,
								RequiredVersion);
							break;
						case AssistantDesigner.StoreProvider.lastSyncObject:
							ReduceBuilder($"{"BLII/MADI Concentrator 051 Card "}{BlacklightPortIndex}{"b"}", statusArgs.UpperVersion,
								RequiredVersion);
							break;
					}
					break;
				case BlacklightDeviceType.DanteExternal:
					Log.TraceEvent (TraceEventType.Error, 0,
						"SetDeviceType - we must not be set to BlacklightDeviceType.HCExternal");
					ListBookmark();
					break;
			}
		}
	}
}
