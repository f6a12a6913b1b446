/*
 * Reads the required firmware version once, stores it in a static, and creates one ActionList per
 * regular of External151CardFirmwareUpdate. It then routes each device status event to the card
 * whose index matches the status port index. The constants name the firmware folder and files that
 * the export function copies. FreeMenu publishes the empty report for every card.
 */
using System;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class ComponentContext
	{
		public const string containerInstance = "Firmware151";

		public const string logCount = "Firmware151_version.txt";

		public const string versionAvailable = "Firmware151.pof";

		public const string managerList = "DanteSoftware151_Live_version.txt";

		public const string dataInitialized = "DanteSoftware151_Live.dnt";

		public const string currentFilter = "DanteSoftware151_SysT_NonSRC_version.txt";

		public const string optionsInstance = "DanteSoftware151_SysT_NonSRC.dnt";

		public const string propStoreCollection = "DanteSoftware151_SysT_SRC_version.txt";

		public const string rootWindow = "DanteSoftware151_SysT_SRC.dnt";

		private readonly ActionList[] cards;

		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("External151CardFirmwareController", System.Diagnostics.SourceLevels.Verbose);

		/// <summary>
		/// The value is static so that each ActionList reads it without a reference to this object.
		/// Constructing another instance rereads and overwrites it.
		/// </summary>
		private static uint requiredVersion;

		public ComponentContext(TreeNodeManager treeNodeManager)
		{
			// Read the required firmware version
			RequiredVersion = ReadRequiredVersion();

			// Create the card controls
			int countLength = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External151CardFirmwareUpdate);
			// The array position equals the card index passed to each ActionList.
			cards = new ActionList[countLength];
			for (int i = 0; i < countLength; i++)
			{
				cards[i] = new ActionList(i);
			}

			// Listen for blacklight device status changes
			treeNodeManager.optionsInstance += OnDeviceStatusChanged;
		}

		public static uint RequiredVersion
		{
			get { return requiredVersion; }
			private set { requiredVersion = value; }
		}

		private void OnDeviceStatusChanged(object sender, EditorInfo info)
		{
			// Copy the device type
			DeviceDictionary deviceType = info.BlacklightDeviceStatus;

			int cardNum = deviceType.BlacklightPortIndex;

			// An index at or beyond the card count is logged and the event is dropped.
			if (cardNum < cards.Length)
			{
				cards[cardNum].QuoteOptions(deviceType);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"External151CardFirmwareController - blacklight card index {0} out of range", cardNum);
			}
		}

		/// <summary>
		/// Skips the first line of the version file and parses the second as an unsigned integer.
		/// For example, a file whose second line is "42" yields 42. The result is 0 when update
		/// file access is off, when the second line is missing, or when opening or parsing fails.
		/// ActionList shows a 0 as a missing update file.
		/// </summary>
		private static uint ReadRequiredVersion()
		{
			uint version = 0;

			if (ProcessUtil.AccessUpdateFiles)
			{
				// The folder and file match containerInstance and logCount.
				string versionFileName = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware151", "Firmware151_version.txt");

				try
				{
					using (var reader = new StreamReader(versionFileName))
					{
						reader.ReadLine();
						string dataPath = reader.ReadLine();
						if (dataPath != null)
						{
							version = uint.Parse(dataPath);
						}
					}
				}
				catch (Exception e)
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
						"ReadRequiredVersion: file '{0}' failed with '{1}'", versionFileName, e.Message);
					version = 0;
				}
			}

			return version;
		}

		internal void FreeMenu()
		{
			foreach (var allocator in cards)
			{
				allocator.ResetCurrentVersion();
			}
		}
	}
}
