/*
 * Tracks the firmware versions of External051 cards and publishes them to displays. When it is
 * constructed, EmulatorStream reads two required version numbers from text files next to the
 * executable. It then builds one PaneContext per External051 regular. Each blacklight device
 * status event goes to the card whose position matches the event's port index. TemplateContext is
 * the assigner function that turns a name, a current version, a required version and a status into
 * a version row and sends it to the displays.
 */
namespace AudioEngine
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;

	using PRIRORA.AssignerLib;
	using PRIRORA.Blacklight;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.TempestUtils;
	using PRIRORA.UtilsLib;

	internal class EmulatorStream
	{
		#region Private Static Readonly Fields

		public const string lastLog = "Firmware051";

		public const string userDataMap = "Firmware051_version.txt";

		public const string parentPath = "Firmware051Twin";

		public const string currentTimer = "Firmware051Twin_version.txt";

		static readonly SeverityTraceSource Log = new SeverityTraceSource("External051CardFirmwareController");

		#endregion

		#region Static Fields

		/// <summary>
		/// These are static, so all instances share them, and each EmulatorStream constructor
		/// overwrites both values.
		/// </summary>
		static uint requiredVersion051;

		static uint requiredVersion051Twin;

		#endregion

		#region Fields

		public const string pathAvailable = "Firmware051.cdf";

		public const string userDataHeader = "Firmware051Twin.cdf";

		readonly PaneContext[] cards;

		#endregion

		#region Constructors and Destructors

		public EmulatorStream(DomainProvider domainProvider)
		{
			// Both files are read before the cards exist, so the required versions are already set
			// when the first status event arrives. A value of 0 means the file could not be used.
			RequiredVersion051 = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, lastLog, userDataMap));
			RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, parentPath, currentTimer));

			int count = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051);
			// A card's array position equals its blacklight port index, and
			// OnBlacklightDeviceStatusChanged uses that index to find the card.
			this.cards = new PaneContext[count];

			for (int i = 0; i < count; i++)
			{
				this.cards[i] = new PaneContext(i);
			}

			domainProvider.BlacklightDeviceStatusChanged += this.OnBlacklightDeviceStatusChanged;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the required firmware version.
		/// </summary>
		public static uint RequiredVersion051
		{
			get
			{
				return requiredVersion051;
			}

			private set
			{
				requiredVersion051 = value;
			}
		}

		/// <summary>
		/// Gets the required firmware version.
		/// </summary>
		public static uint RequiredVersion051Twin
		{
			get
			{
				return requiredVersion051Twin;
			}

			private set
			{
				requiredVersion051Twin = value;
			}
		}

		#endregion

		#region Methods

		internal void DetachDirectory()
		{
			foreach (PaneContext card in this.cards)
			{
				card.AttachWindow();
			}
		}

		void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs args)
		{
			PriroraAssert.Assert(args != null, "BlacklightDeviceStatusEventArgs args is null.");

			int index = args.BlacklightDeviceStatus.BlacklightPortIndex;
			// An index at or beyond the card count is logged and the event is dropped, so no card
			// changes.
			if (index < this.cards.Length)
			{
				this.cards[index].ShowNetwork(args.BlacklightDeviceStatus);
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", index);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns 0 when update file access is off, when the file has no second line, or when
		/// opening or parsing fails. Failures are logged with the file name.
		/// </summary>
		static uint ReadRequiredVersion(string fileName)
		{
			uint version = 0;

			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				try
				{
					using (StreamReader reader = new StreamReader(fileName))
					{
						/* Skip to the next line, because the 0th line is a date/time stamp. */
						reader.ReadLine();

						string line = reader.ReadLine();
						if (line != null)
						{
							// The second line must hold a plain unsigned integer. "1234" gives
							// 1234, but "1.2" or a blank line throws before version is assigned,
							// so the result stays 0.
							version = uint.Parse(line);
						}
					}
				}
				catch (Exception ex)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
				}
			}

			return version;
		}
		#endregion
	}
	internal sealed class TemplateContext : AssignerFunction
	{
		#region Constructors and Destructors

		public TemplateContext(PartitionScope card)
			: base("External051CardVersionData", AssignerRegularity.External051, AssignerRegularityHelper.ToRegular(AssignerRegularity.External051, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.Version, null, InputValidity.Never, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
		{
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// A current version of 0 makes PrintForm send an empty row, which is the state before any
		/// status message arrives.
		/// </summary>
		public void EnableDirectory()
		{
			/* No version will be displayed until a blacklight device status message has been received. */
			PrintForm(string.Empty, 0, 0, "Error: No current version", false);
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

			// Only a nonzero current version produces a filled row. With current 0 the args are
			// empty, so the status text passed in is not shown.
			if (currentVersion > 0)
			{
				args = new VersionListValueEventArgs(new VersionData(name, currentText, requiredText, status, actionEnabled, "Update"));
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
