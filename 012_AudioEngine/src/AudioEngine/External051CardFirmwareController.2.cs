/*
 * Tracks external 051 concentrator card firmware per blacklight port and card slot, and shows each
 * card's current and required version on the displays. TreeNodeProvider reads the required single
 * and twin versions from text files next to the executable into static properties. It then builds
 * one TreeNodeScope per port and passes each device status event to the scope at the event's port
 * index. StubAttribute turns a device status into a firmware file path, a required version and a
 * display line sent through its AddinSet. Its External051CardUpdateFunction starts an update from
 * the path and versions last stored. The static required versions stay 0 until a TreeNodeProvider
 * has been constructed, and JoinVector then reports a missing update file.
 */
namespace AudioEngine
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	#region StubAttribute

	internal class StubAttribute
	{
		private readonly AddinSet dspSoundCardVersionData;

		/// <summary>
		/// Firmware image path, set by RebuildControl for Single and Twin devices and read when the
		/// user starts an update; it is null until then.
		/// </summary>
		private string fullFilePath;
		private static readonly SeverityTraceSource TraceSeverity = new SeverityTraceSource("External051Card");
		/// <summary>
		/// CurrentVersion is set only by JoinVector and RequiredVersion only by RebuildControl.
		/// Both feed the update request and keep their last values when ListConnection clears the
		/// display.
		/// </summary>
		private uint currentVersion;
		private uint requiredVersion;
		private readonly int blacklightPortIndex;
		private readonly TreeNodeScope.RegistryInfo cardIndex;

		public string FullFilePath
		{
			get { return this.fullFilePath; }
			private set { this.fullFilePath = value; }
		}

		public uint CurrentVersion
		{
			get { return this.currentVersion; }
			private set { this.currentVersion = value; }
		}

		public uint RequiredVersion
		{
			get { return this.requiredVersion; }
			private set { this.requiredVersion = value; }
		}

		public int BlacklightPortIndex { get { return this.blacklightPortIndex; } }

		public TreeNodeScope.RegistryInfo CardIndex { get { return this.cardIndex; } }

		public StubAttribute(int blacklightPortIndex, TreeNodeScope.RegistryInfo cardIndex)
		{
			this.blacklightPortIndex = blacklightPortIndex;
			this.cardIndex = cardIndex;
			// The port and card index must be assigned first, because the update function's base
			// constructor reads both from this object.
			new External051CardUpdateFunction(this);
			this.dspSoundCardVersionData = new AddinSet(this);
			// Starts with an empty version list until a device status arrives.
			this.ListConnection();
		}

		/// <summary>
		/// An upgrade version of 0 means the required version could not be read, and equal versions
		/// mean up to date. Any other difference, higher or lower, sets the update flag. Example:
		/// current 5 and required 7 send "5" and "7" with the press-and-hold message and the flag
		/// set.
		/// </summary>
		public void JoinVector(string name, uint currentVersion, uint upgradeVersion)
		{
			this.CurrentVersion = currentVersion;

			if (upgradeVersion == 0)
			{
				this.dspSoundCardVersionData.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Error: Missing update file", false);
				return;
			}

			if (this.CurrentVersion == upgradeVersion)
			{
				this.dspSoundCardVersionData.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Up to date", false);
				return;
			}

			this.dspSoundCardVersionData.BatchBuildMethodAndJoinDirectory(name, this.CurrentVersion, upgradeVersion, "Press and hold button to start update (refer to install notes)", true);
		}

		/// <summary>
		/// Clears this card's display line, because a current version of 0 makes AddinSet send an
		/// empty list.
		/// </summary>
		internal void ListConnection()
		{
			this.dspSoundCardVersionData.TestTextFileAndJoinDirectory();
		}

		public void RebuildControl(QueueInfo blacklightDeviceStatus)
		{
			BlacklightDeviceType? deviceType = blacklightDeviceStatus.RebuildControl;
			// A status without a device type leaves the stored path, versions and display as they
			// were.
			if (!deviceType.HasValue)
			{
				return;
			}

			// Device types without a case here, such as the MCM types, leave everything unchanged.
			switch (deviceType.Value)
			{
				case BlacklightDeviceType.None:
					this.ListConnection();
					break;

				case BlacklightDeviceType.Single:
					// Path and required version are stored before JoinVector, so a later update
					// request uses the image that matches the device type.
					this.FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, TreeNodeProvider.FirmwareDir051, TreeNodeProvider.Firmware051Filename);
					this.RequiredVersion = TreeNodeProvider.RequiredVersion051;
					// A Single device is shown only in the previousKeywords slot, using LowerVer,
					// and the urlInstance slot is cleared. Other CardIndex values change nothing
					// further.
					switch (this.CardIndex)
					{
						case TreeNodeScope.RegistryInfo.previousKeywords:
							this.JoinVector(string.Format("BLII/MADI Concentrator 051 Card {0}", this.BlacklightPortIndex), blacklightDeviceStatus.LowerVer, this.RequiredVersion);
							break;
						case TreeNodeScope.RegistryInfo.urlInstance:
							this.ListConnection();
							break;
					}
					break;

				case BlacklightDeviceType.Twin:
					this.FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, TreeNodeProvider.FirmwareDir051Twin, TreeNodeProvider.Firmware051TwinFilename);
					this.RequiredVersion = TreeNodeProvider.RequiredVersion051Twin;
					// A Twin device fills both slots, with LowerVer suffixed "a" and UpperVer
					// suffixed "b". For port 2 the names end in "Card 2a" and "Card 2b".
					switch (this.CardIndex)
					{
						case TreeNodeScope.RegistryInfo.previousKeywords:
							this.JoinVector(string.Format("BLII/MADI Concentrator 051 Card {0}a", this.BlacklightPortIndex), blacklightDeviceStatus.LowerVer, this.RequiredVersion);
							break;
						case TreeNodeScope.RegistryInfo.urlInstance:
							this.JoinVector(string.Format("BLII/MADI Concentrator 051 Card {0}b", this.BlacklightPortIndex), blacklightDeviceStatus.UpperVer, this.RequiredVersion);
							break;
					}
					break;

				case BlacklightDeviceType.HCExternal:
					TraceSeverity.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we don't handle BlacklightDeviceType.HCExternal");
					this.ListConnection();
					break;
			}
		}
	}
	#endregion

	#region External051CardUpdateFunction

	internal sealed class External051CardUpdateFunction : AssignerFunction
	{
		#region Fields

		private readonly StubAttribute parentCard;

		#endregion // Fields

		#region Events

		private static readonly SeverityTraceSource TraceSeverity = new SeverityTraceSource("External051CardUpdateFunction", SourceLevels.Information);

		#endregion // Events

		#region Constructor

		/// <summary>
		/// Addressed by the port index mapped through ToRegular and by the card index, the same
		/// arguments the card's AddinSet uses.
		/// </summary>
		public External051CardUpdateFunction(StubAttribute parentCard)
			: base("External051CardFirmwareUpdate",
				   AssignerRegularity.AssignerRegularity_Regular_Regular,
				   AssignerRegularityHelper.ToRegular(AssignerRegularity.AssignerRegularity_Regular_Regular, parentCard.BlacklightPortIndex),
				   (int)parentCard.CardIndex,
				   DisplayAs.DisplayAs_Popup,
				   null,
				   InputValidity.InputValidity_FromFunctionText,
				   OutputValidity.OutputValidity_Display,
				   DisplayUnits.DisplayUnits_Na,
				   LedColourType.LedColourType_Undefined,
				   true)
		{
			this.parentCard = parentCard;
		}

		#endregion // Constructor

		#region From AssignerFunction

		protected override void Input(ValueEventArgs e)
		{
			TraceSeverity.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
			// Passes ShowPopup as the progress callback, with the path and versions last set by
			// RebuildControl. A false return is logged as another update being in progress.
			if (!External051CardFirmwareUpdater.DoUpdate(this.ShowPopup, (int)this.parentCard.CardIndex, this.parentCard.FullFilePath, this.parentCard.CurrentVersion, this.parentCard.RequiredVersion))
			{
				TraceSeverity.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
			}
		}
		#endregion // From AssignerFunction

		#region Private methods

		private void ShowPopup(bool show, string text, int progress)
		{
			ProgressPopupValueEventArgs msg = new ProgressPopupValueEventArgs(
				show,
				text,
				progress);
			this.SendToDisplays(msg);
		}
		#endregion // Private methods
	}
	#endregion

	#region TreeNodeProvider

	internal class TreeNodeProvider
	{
		#region Fields

		public const string FirmwareDir051 = "Firmware051";
		public const string FirmwareVer051 = "Firmware051_version.txt";
		public const string FirmwareDir051Twin = "Firmware051Twin";
		public const string FirmwareVer051Twin = "Firmware051Twin_version.txt";
		public const string Firmware051Filename = "Firmware051.cdf";
		public const string Firmware051TwinFilename = "Firmware051Twin.cdf";

		private static uint requiredVersion051;
		private static uint requiredVersion051Twin;
		private readonly TreeNodeScope[] cards;

		#endregion // Fields

		#region Events

		private static readonly SeverityTraceSource TraceSeverity = new SeverityTraceSource("External051CardFirmwareController", SourceLevels.Verbose);

		#endregion // Events

		#region Constructor

		public TreeNodeProvider(ResourceTree resourceTree)
		{
			// Both required versions are static, so constructing a provider changes the values
			// every StubAttribute reads. A failed read stores 0.
			RequiredVersion051 = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDir051, FirmwareVer051));
			RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDir051Twin, FirmwareVer051Twin));

			// One TreeNodeScope per port, indexed by port number as HandleDeviceStatus expects.
			int numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.AssignerRegularity_Regular_Regular);
			this.cards = new TreeNodeScope[numPorts];
			for (int i = 0; i < numPorts; i++)
			{
				this.cards[i] = new TreeNodeScope(i);
			}
			resourceTree.variableToken += new EventHandler<ProcessProvider>(this.HandleDeviceStatus);
		}

		#endregion // Constructor

		#region Properties

		public static uint RequiredVersion051
		{
			get { return requiredVersion051; }
			private set { requiredVersion051 = value; }
		}

		public static uint RequiredVersion051Twin
		{
			get { return requiredVersion051Twin; }
			private set { requiredVersion051Twin = value; }
		}

		#endregion // Properties

		#region Private/Internal Methods

		private void HandleDeviceStatus(object sender, ProcessProvider e)
		{
			int portIndex = e.BlacklightDeviceStatus.BlacklightPortIndex;
			// Indices at or beyond the number of ports are logged as errors and dropped.
			if (portIndex < this.cards.Length)
			{
				this.cards[portIndex].LoadEditor(e.BlacklightDeviceStatus);
				return;
			}
			TraceSeverity.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", portIndex);
		}

		/// <summary>
		/// Skips the first line and parses the second as an unsigned decimal. It returns 0 when
		/// update files are not accessible, when the file has fewer than two lines, or when opening
		/// or parsing fails, for example on "abc" or "-1". Only open and parse failures are traced.
		/// </summary>
		private static uint ReadRequiredVersion(string versionPath)
		{
			uint requiredVersion = 0;

			if (ProcessUtil.AccessUpdateFiles)	// This is false if automation is running in Visual Studio.
			{
				try
				{
					using (StreamReader sr = new StreamReader(versionPath))
					{
						sr.ReadLine(); //signature
						string reqVer = sr.ReadLine(); //version
						if (reqVer != null)
						{
							requiredVersion = uint.Parse(reqVer);
						}
					}
				}
				catch (Exception ex)
				{
					TraceSeverity.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionPath, ex.Message);
				}
			}
			return requiredVersion;
		}

		internal void FindCommand()
		{
			foreach (TreeNodeScope card in this.cards)
			{
				card.CopyResource();
			}
		}

		#endregion // Private/Internal Methods
	}
	#endregion

	#region AddinSet

	internal sealed class AddinSet : AssignerFunction
	{
		#region Constructor

		public AddinSet(StubAttribute parentCard)
			: base("External051CardVersionData",
					 AssignerRegularity.AssignerRegularity_Regular_Regular,
					 AssignerRegularityHelper.ToRegular(AssignerRegularity.AssignerRegularity_Regular_Regular, parentCard.BlacklightPortIndex),
					 (int)parentCard.CardIndex,
					 DisplayAs.DisplayAs_SelectCardVersion,
					 null,
					 InputValidity.InputValidity_Hide,
					 OutputValidity.OutputValidity_Display,
					 DisplayUnits.DisplayUnits_Na,
					 LedColourType.LedColourType_Undefined,
					 true)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Whenever currentVersion is 0 the list is empty and the name and message are dropped;
		/// otherwise it holds one entry. An upgrade version of 0 shows as an empty string, so
		/// ("Card 3", 12, 0, ...) gives current "12" and required "".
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

		/// <summary>
		/// Because the current version passed is 0, the result is an empty list and the message
		/// text is not carried.
		/// </summary>
		public void TestTextFileAndJoinDirectory()
		{
			this.BatchBuildMethodAndJoinDirectory("", 0, 0, "Error: No current version", false);
		}
		#endregion

		#region From AssignerFunction

		protected override void Input(ValueEventArgs e)
		{
			// No command support here.
		}
		#endregion
	}
	#endregion
}
