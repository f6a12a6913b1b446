/*
 * Shows the firmware version of the external 151 card on one blacklight port and flags when it
 * differs from the required version. SolutionInvoker receives device status through ListProcess.
 * For HCExternal and the MCM types it derives a display name and current version and publishes the
 * line through its DockingPaneQueue, while None, Single and Twin clear the line. The required
 * version is taken from ComponentCollection.RequiredVersion.
 */
namespace AudioEngine
{
	using System.Diagnostics;
	using System.Globalization;
	
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.Severity;

	#region SolutionInvoker

	internal class SolutionInvoker
	{
		private readonly DockingPaneQueue dockingPaneQueue;

		private uint currentVersion;
		private static readonly SeverityTraceSource TraceSeverity = new SeverityTraceSource("External151Card");
		private readonly int blacklightPortIndex;

		public uint CurrentVersion
		{
			get { return this.currentVersion; }
			private set { this.currentVersion = value; }
		}

		public int BlacklightPortIndex { get { return this.blacklightPortIndex; } }

		public SolutionInvoker(int blacklightPortIndex)
		{
			this.blacklightPortIndex = blacklightPortIndex;
			this.dockingPaneQueue = new DockingPaneQueue(this);
			new RegistryStream(this);
			// Starts with an empty version list until a device status arrives.
			this.ExtractComponent();
		}

		/// <summary>
		/// A required version of 0 means a missing update file, and equal versions mean up to date.
		/// Any other difference sets the update flag.
		/// </summary>
		public void CheckPath(string name, uint currentVersion, uint upgradeVersion)
		{
			this.CurrentVersion = currentVersion;

			if (upgradeVersion == 0)
			{
				this.dockingPaneQueue.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Error: Missing update file", false);
				return;
			}

			if (this.CurrentVersion == upgradeVersion)
			{
				this.dockingPaneQueue.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Up to date", false);
				return;
			}

			this.dockingPaneQueue.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Update required (refer to install notes)", true);
		}

		internal void ExtractComponent()
		{
			this.dockingPaneQueue.SendVersionData();
		}

		public void ListProcess(QueueInfo blacklightDeviceStatus)
		{
			BlacklightDeviceType? deviceType = blacklightDeviceStatus.RebuildControl;
			// A status without a device type leaves the display as it was.
			if (!deviceType.HasValue)
			{
				return;
			}

			switch (deviceType.Value)
			{
				case BlacklightDeviceType.None:
					this.ExtractComponent();
					break;

				case BlacklightDeviceType.Single:
					TraceSeverity.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
					this.ExtractComponent();
					break;

				case BlacklightDeviceType.Twin:
					TraceSeverity.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
					this.ExtractComponent();
					break;

				case BlacklightDeviceType.HCExternal:
				case BlacklightDeviceType.DanteMcm:
				case BlacklightDeviceType.DanteMcmTwin:
				case BlacklightDeviceType.BridgeMcm:
				case BlacklightDeviceType.BridgeMcmTwin:
					// The offset is removed from the lower version word, so for example LowerVer
					// 32773 gives version 5.
					uint currentAppMcm151Version = blacklightDeviceStatus.LowerVer - 32768;

					// The port number is shown one-based. Only BridgeMcmTwin is labelled Bridge;
					// every other type listed here is labelled ZenleLin.
					string name = (deviceType.Value == BlacklightDeviceType.BridgeMcmTwin ? "BLII Bridge 151 Card " : "ZenleLin 151 Card ") + (this.BlacklightPortIndex + 1);

					this.CheckPath(name, currentAppMcm151Version, ComponentCollection.RequiredVersion);
					break;
			}
		}
	}
	#endregion

	#region DockingPaneQueue

	internal sealed class DockingPaneQueue : AssignerFunction
	{
		/// <summary>
		/// Uses the port index mapped through ToRegular and a fixed card index of 0.
		/// </summary>
		public DockingPaneQueue(SolutionInvoker parentFirmwareController)
			: base("External151CardVersionData",
					 AssignerRegularity.AssignerRegularity_Regular_Regular,
					 AssignerRegularityHelper.ToRegular(AssignerRegularity.AssignerRegularity_Regular_Regular, parentFirmwareController.BlacklightPortIndex),
					 0,
					 DisplayAs.DisplayAs_SelectCardVersion,
					 null,
					 InputValidity.InputValidity_Hide,
					 OutputValidity.OutputValidity_Display,
					 DisplayUnits.DisplayUnits_Na,
					 LedColourType.LedColourType_Undefined,
					 true)
		{
		}

		/// <summary>
		/// Sends an empty list when currentVersion is 0 and otherwise one entry. An upgrade version
		/// of 0 shows as an empty string.
		/// </summary>
		public void BatchBuildMethodAndJoinDirectory(string name, uint currentVersion, uint upgradeVersion, string message, bool boolField)
		{
			string requiredVersionStr = upgradeVersion.ToString(CultureInfo.InvariantCulture);
			if (upgradeVersion == 0)
			{
				requiredVersionStr = "";
			}

			VersionListValueEventArgs msg;
			string currentVersionStr = currentVersion.ToString(CultureInfo.InvariantCulture);
			if (currentVersion > 0)
			{
				VersionData versionData = new VersionData(name, currentVersionStr, requiredVersionStr, message, boolField);
				msg = new VersionListValueEventArgs(new[] { versionData });
			}
			else
			{
				msg = new VersionListValueEventArgs();
			}
			this.SendToDisplays(msg);
		}

		internal void SendVersionData()
		{
			this.BatchBuildMethodAndJoinDirectory("", 0, 0, "Error: No current version", false);
		}

		protected override void Input(ValueEventArgs e)
		{
			// No command support here.
		}
	}
	#endregion
}
