/*
 * Tracks the firmware version reported by each External151 card and publishes it to displays.
 * ImageStream reads one required version from a text file next to the executable and creates one
 * ReferenceSet per External051 regular. It then routes each blacklight device status event to the
 * card at the event's port index. ReferenceSet turns a status into a display name and a current
 * version, compares them with ImageStream.RequiredVersion and chooses a status line.
 * DeploymentEventArgs formats the result as a version row and sends it to the displays.
 */
namespace AudioEngine
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Text;

	using PRIRORA.AssignerLib;
	using PRIRORA.Blacklight;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

    /// <summary>
    /// There is one instance per blacklight port. It owns that port's display function and holds
    /// the last version it was given.
    /// </summary>
    internal class ReferenceSet
	{
		#region Private Static Readonly Fields

		static readonly SeverityTraceSource Log = new SeverityTraceSource("External151Card");

		#endregion

		#region Fields

		readonly DeploymentEventArgs versionData;

		uint currentVersion;

		readonly int blacklightPortIndex;

		#endregion

		#region Constructors and Destructors

		public ReferenceSet(int blacklightPortIndex)
		{
			this.blacklightPortIndex = blacklightPortIndex;
			this.versionData = new DeploymentEventArgs(this);
			new ContextDictionary(this);
			// Every card starts in the placeholder state until a status message arrives.
			this.RegisterTreeNode();
		}

		#endregion

		#region Public Properties

		public uint CurrentVersion
		{
			get
			{
				return this.currentVersion;
			}

			private set
			{
				this.currentVersion = value;
			}
		}

		/// <summary>
		/// Gets the blacklight port index.
		/// </summary>
		public int BlacklightPortIndex
		{
			get
			{
				return this.blacklightPortIndex;
			}
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Stores the version, then chooses the status. A required version of 0 gives "Error:
		/// Missing update file" with the action disabled. Otherwise, version 5 against required 5
		/// gives "Up to date" and version 4 against 5 gives the update-required text; both enable
		/// the action.
		/// </summary>
		public void CopyBuilder(string name, uint version, uint requiredVersion)
		{
			this.CurrentVersion = version;

			if (requiredVersion == 0)
			{
				this.versionData.PrintForm(name, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
			}
			else if (this.CurrentVersion == requiredVersion)
			{
				this.versionData.PrintForm(name, this.CurrentVersion, requiredVersion, "Up to date", true);
			}
			else
			{
				this.versionData.PrintForm(name, this.CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
			}
		}

		internal void RegisterTreeNode()
		{
			this.versionData.EnableDirectory();
		}

		/// <summary>
		/// Only the listed device types are handled. Any other value leaves both the stored version
		/// and the display unchanged.
		/// </summary>
		public void OpenCondition(BlacklightDeviceStatus status)
		{
			switch (status.DeviceType)
			{
				case BlacklightDeviceType.Dante:
				case BlacklightDeviceType.DanteLive:
				case BlacklightDeviceType.DanteSysTNonSrc:
				case BlacklightDeviceType.DanteSysTSrc:
				case BlacklightDeviceType.BLIIBridge:
				case BlacklightDeviceType.XLight:
				{
					// Subtracts 0x8000 from LowerVer, so a LowerVer of 0x8005 gives version 5.
					uint version = status.LowerVer - 0x00008000;

					StringBuilder name = new StringBuilder();
					AppendDeviceName(status.DeviceType, name);
					// The name is the device label followed by the regular for this card's port.
					name.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.External051, this.BlacklightPortIndex));

					// Every device type in this group is compared against the same single required
					// version held by ImageStream.
					this.CopyBuilder(name.ToString(), version, ImageStream.RequiredVersion);
					break;
				}

				// No device, and the unhandled Single and Twin types, all return the card to the
				// placeholder row.
				case BlacklightDeviceType.None:
					this.RegisterTreeNode();
					break;

				case BlacklightDeviceType.Single:
					Log.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
					this.RegisterTreeNode();
					break;

				case BlacklightDeviceType.Twin:
					Log.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
					this.RegisterTreeNode();
					break;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// BLIIBridge and XLight get their own labels. Every other type, and a null value, falls
		/// through to the default label. Each label ends in a space, which separates it from the
		/// regular appended after it.
		/// </summary>
		static void AppendDeviceName(BlacklightDeviceType? deviceType, StringBuilder name)
		{
			/* This should always be Dante, since we don't handle Single/Twin. */
			PriroraAssert.Assert(deviceType.HasValue);

			if (deviceType.HasValue)
			{
				switch (deviceType.Value)
				{
					case BlacklightDeviceType.BLIIBridge:
						name.Append("BLII Bridge 151 Card ");
						return;
					case BlacklightDeviceType.XLight:
						name.Append("X-Light Bridge 151 Card ");
						return;
				}
			}

			name.Append("ZenleLin 151 Card ");
		}

		#endregion
	}
	internal class ImageStream
	{
		#region Private Static Readonly Fields

		public const string lastLog = "Firmware151";

		public const string userDataMap = "Firmware151_version.txt";

		public const string parentPath = "Firmware151.pof";

		public const string currentTimer = "DanteSoftware151_Live_BLIIBridge_version.txt";

		public const string pathAvailable = "DanteSoftware151_Live_BLIIBridge.dnt";

		public const string userDataHeader = "DanteSoftware151_Live_XLightBridge_version.txt";

		public const string previousName = "DanteSoftware151_Live_XLightBridge.dnt";

		public const string managerSet = "DanteSoftware151_SysT_NonSRC_version.txt";

		public const string queryCount = "DanteSoftware151_SysT_NonSRC.dnt";

		public const string rootSession = "DanteSoftware151_SysT_SRC_version.txt";

		public const string firstVersion = "DanteSoftware151_SysT_SRC.dnt";

		static readonly SeverityTraceSource Log = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

		#endregion

		#region Static Fields

		/// <summary>
		/// This is static, so all instances share it and each constructor overwrites it.
		/// ReferenceSet.OpenCondition reads it.
		/// </summary>
		static uint requiredVersion;

		#endregion

		#region Fields

		readonly ReferenceSet[] cards;

		#endregion

		#region Constructors and Destructors

		public ImageStream(DomainProvider domainProvider)
		{
			// The file is read before any card is created, so status events compare against the
			// loaded value.
			RequiredVersion = ReadRequiredVersion();

			// The array is sized from the External051 regular count, and a card's position equals
			// its port index.
			int count = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051);
			this.cards = new ReferenceSet[count];

			for (int i = 0; i < count; i++)
			{
				this.cards[i] = new ReferenceSet(i);
			}

			domainProvider.BlacklightDeviceStatusChanged += this.OnBlacklightDeviceStatusChanged;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the required firmware version.
		/// </summary>
		public static uint RequiredVersion
		{
			get
			{
				return requiredVersion;
			}

			private set
			{
				requiredVersion = value;
			}
		}

		#endregion

		#region Methods

		void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs eventArgs)
		{
			PriroraAssert.Assert(eventArgs != null, "BlacklightDeviceStatusEventArgs args is null.");

			BlacklightDeviceStatus args = eventArgs.BlacklightDeviceStatus;
			int index = args.BlacklightPortIndex;
			// An index at or beyond the card count is logged and the event is dropped.
			if (index < this.cards.Length)
			{
				this.cards[index].OpenCondition(args);
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", index);
			}
		}		

		/// <summary>
		/// Returns 0 when update file access is off, when the second line is missing, or when the
		/// file cannot be opened or parsed. A result of 0 later shows as a missing update file.
		/// </summary>
		static uint ReadRequiredVersion()
		{
			uint version = 0;

			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				string fileName = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, lastLog, userDataMap);
				
				try
				{
					using (StreamReader reader = new StreamReader(fileName))
					{
						/* Skip to the next line, because the 0th line is a date/time stamp. */
						reader.ReadLine();

						string line = reader.ReadLine();
						if (line != null)
						{
							version = uint.Parse(line);
						}
					}
				}
				catch (Exception ex)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);

					version = 0;
				}
			}

			return version;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns every card to the placeholder row.
		/// </summary>
		internal void CopyControl()
		{
			foreach (ReferenceSet entity in this.cards)
			{
				entity.RegisterTreeNode();
			}
		}
		#endregion
	}
	/// <summary>
	/// This matches the 051 display function except that the instance number is fixed at 0 and the
	/// action label differs.
	/// </summary>
	internal sealed class DeploymentEventArgs : AssignerFunction
	{
		#region Constructors and Destructors

		public DeploymentEventArgs(ReferenceSet card)
			: base("External151CardVersionData", AssignerRegularity.External051, AssignerRegularityHelper.ToRegular(AssignerRegularity.External051, card.BlacklightPortIndex), 0, DisplayAs.Version, null, InputValidity.Never, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
		{
		}

		#endregion

		#region Public Methods and Operators

		internal void EnableDirectory()
		{
			/* No version will be displayed until a blacklight device status message has been received. */
			this.PrintForm(string.Empty, 0, 0, "Error: No current version", false);
		}

		public void PrintForm(string name, uint currentVersion, uint requiredVersion, string status, bool actionEnabled)
		{
			string requiredText = requiredVersion.ToString(CultureInfo.InvariantCulture);

			if (requiredVersion == 0)
			{
				requiredText = string.Empty;
			}

			VersionListValueEventArgs args;
			string currentText = currentVersion.ToString(CultureInfo.InvariantCulture);

			// A current version of 0 sends an empty row, which is how the placeholder clears the
			// display.
			if (currentVersion > 0)
			{
				args = new VersionListValueEventArgs(new VersionData(name, currentText, requiredText, status, actionEnabled, "Export"));
			}
			else
			{
				args = new VersionListValueEventArgs();
			}

			this.SendToDisplays(args);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Display input is ignored.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			/* Do nothing with it, at present. */
		}

		#endregion
	}
}
