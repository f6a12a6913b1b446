/*
 * Holds the firmware state of one external 051 card position, Upper or Lower, on one port: the
 * firmware file path, the card's current version and the required version. The constructor creates
 * an update function that reads this state, then a display, and then resets the display.
 * EditTextFile uses the device type to pick the firmware file and required version, and for each
 * handled position it sends a status line through ResolveOutline.
 */
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
	internal class PartitionScope
	{
		private static readonly SeverityTraceSource componentInfo = new SeverityTraceSource("External051Card");

		private readonly TemplateContext parentPath;

		private string userDataMap;
		private uint parentPath1;
		private uint currentTimer;

		private readonly int pathAvailable;
		private readonly PaneContext.ControlAttribute userDataHeader;

		public PartitionScope(int blacklightPortIndex, PaneContext.ControlAttribute cardIndex)
		{
			pathAvailable = blacklightPortIndex;
			userDataHeader = cardIndex;

			// The update function keeps this scope and reads its path and versions when input
			// arrives; the instance is not stored here.
			new QueueResolver(this);

			parentPath = new TemplateContext(this);

			BuildMethod();
		}

		public string FullFilePath
		{
			get { return userDataMap; }
			private set { userDataMap = value; }
		}

		public uint CurrentVersion
		{
			get { return parentPath1; }
			private set { parentPath1 = value; }
		}

		public uint RequiredVersion
		{
			get { return currentTimer; }
			private set { currentTimer = value; }
		}

		public int BlacklightPortIndex
		{
			get { return pathAvailable; }
		}

		public PaneContext.ControlAttribute CardIndex
		{
			get { return userDataHeader; }
		}

		/// <summary>
		/// Stores the current version, then picks the status: a required version of 0 shows a
		/// missing update file, equal versions show up to date, and anything else flags an update;
		/// for example, current 3 with required 4 asks for the button press.
		/// </summary>
		public void ResolveOutline(string presetSet, uint connectedVersion, uint ignoreContext)
		{
			CurrentVersion = connectedVersion;

			if (ignoreContext == 0)
			{
				parentPath.PrintForm(presetSet, CurrentVersion, ignoreContext, "Error: Missing update file", false);
			}

			else if (CurrentVersion == ignoreContext)
			{
				parentPath.PrintForm(presetSet, CurrentVersion, ignoreContext, "Up to date", false);
			}
			else
			{
				parentPath.PrintForm(presetSet, CurrentVersion, ignoreContext, "Press and hold button to start update (refer to install notes)", true);
			}
		}

		/// <summary>
		/// Only resets the display; FullFilePath and both versions keep their last values.
		/// </summary>
		internal void BuildMethod()
		{
			parentPath.EnableDirectory();
		}

		public void EditTextFile(BlacklightDeviceStatus parentId)
		{
			switch (parentId.DeviceType)
			{
				case BlacklightDeviceType.NotFound:
					BuildMethod();
					break;

				// Single card: only the Upper position reports, using LowerVer, and the Lower
				// position is reset.
				case BlacklightDeviceType.Emulator:
					FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, @"Firmware051", @"Firmware051.cdf");
					RequiredVersion = EmulatorStream.RequiredVersion051;
					switch (CardIndex)
					{
						case PaneContext.ControlAttribute.Upper:
							ResolveOutline(string.Format("BLII/MADI Concentrator 051 Card {0}", BlacklightPortIndex), parentId.LowerVer, RequiredVersion);
							break;

						case PaneContext.ControlAttribute.Lower:
							BuildMethod();
							break;
					}
					break;

				// Twin card: Upper is labelled "a" and takes LowerVer, while Lower is labelled "b"
				// and takes UpperVer.
				case BlacklightDeviceType.Emulator051Twin:
					FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, @"Firmware051Twin", @"Firmware051Twin.cdf");
					RequiredVersion = EmulatorStream.RequiredVersion051Twin;
					switch (CardIndex)
					{
						case PaneContext.ControlAttribute.Upper:
							ResolveOutline(string.Format("BLII/MADI Concentrator 051 Card {0}a", BlacklightPortIndex), parentId.LowerVer, RequiredVersion);
							break;

						case PaneContext.ControlAttribute.Lower:
							ResolveOutline(string.Format("BLII/MADI Concentrator 051 Card {0}b", BlacklightPortIndex), parentId.UpperVer, RequiredVersion);
							break;
					}
					break;

				default:
					componentInfo.TraceEvent(TraceEventType.Information, 0, string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", parentId.DeviceType));
					BuildMethod();
					break;
			}
		}
	}
}
