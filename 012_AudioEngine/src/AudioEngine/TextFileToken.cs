/*
 * Sets up one PluginList per Processor regular and routes device status changes to the card whose
 * port index matches. The required firmware version is read once per construction from the second
 * line of a text file into the static RequiredVersion, which each card then compares against. The
 * file name constants also give DatabaseList its export list. AddXmlFile clears the version
 * display of every card.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.EdidFactory;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Audio;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.UserFunction;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace AudioEngine
{
	/// <summary>
	/// This class is responsible for the firmware of I/O cards.
	/// </summary>
	internal class TextFileToken
	{
		private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

		/// <summary>
		/// This folder under the executable directory holds both the version file read here and the
		/// files DatabaseList exports.
		/// </summary>
		public const string ExternalDirPath = "Firmware151";
		public const string ExternalVersionFilename = "Firmware151_version.txt";
		public const string ExternalFirmwareFilename = "Firmware151.pof";

		public const string BroadcastDnetNonSrcVersionFilename = "DanteSoftware151_SysT_NonSRC_version.txt";
		public const string BroadcastDnetNonSrcFilename = "DanteSoftware151_SysT_NonSRC.dnt";

		public const string BroadcastDnetSrcVersionFilename = "DanteSoftware151_SysT_SRC_version.txt";
		public const string BroadcastDnetSrcFilename = "DanteSoftware151_SysT_SRC.dnt";

		public const string LiveDnetVersionFilename = "DanteSoftware151_Live_version.txt";
		public const string LiveDnetFilename = "DanteSoftware151_Live.dnt";

		
		/// <summary>
		/// Static, so all instances share it, and each construction overwrites it.
		/// </summary>
		private static uint _required;
		
		public static uint RequiredVersion
		{
			get => _required;
			private set => _required = value;
		}

		private readonly PluginList[] cards;

		public TextFileToken(DomainService linkable)
		{
			// Read before subscribing, so status events always compare against the loaded value.
			RequiredVersion = ReadRequiredVersion();

			var numBlCards = AssignerRegularity.Processor.NumRegulars();
			cards = new PluginList[numBlCards];

			for (var index = 0; index < numBlCards; index++)
			{
				cards[index] = new PluginList(index);
			}
			// Subscribed only after every slot in cards is filled, so the handler never meets an
			// empty entry.
			linkable.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
		}

		private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
		{
			var status = e.BlacklightDeviceStatus;

			var index = status.BlacklightPortIndex;

			if (index < cards.Length)
			{
				cards[index].InsertBuilder(status);
			}
			else
			{
				Severity.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", index);
			}
		}

		private static uint ReadRequiredVersion()
		{
			uint requiredVersion = 0;
			// When update files are not accessible, 0 is returned, which cards show as a missing
			// update file.
			if (ProcessUtil.AccessUpdateFiles)
			{
				var path = Path.Combine(ProcessUtil.ExecutableDirectory, ExternalDirPath,  ExternalVersionFilename);

				try
				{
					// Open the text file using a stream reader.
					using (var sr = new StreamReader(path))
					{
						// Skip first line:
						sr.ReadLine();
						// Example: a file whose second line is "1234" gives 1234; a file with only
						// one line leaves 0.
						var line = sr.ReadLine();
						if (null != line)
						{
							// uint.Parse throws on non-numeric or negative text; the catch then
							// resets the value to 0.
							requiredVersion = uint.Parse(line);
						}
					}
				}
				catch (Exception e)
				{
					Severity.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, e.Message);
					requiredVersion = 0;
				}
			}
			return requiredVersion;
		}

		/// <summary>
		/// Puts each card's version row back to the empty state.
		/// </summary>
		internal void AddXmlFile()
		{
			foreach (var card in cards)
			{
				card.GenerateToolbar();
			}
		}
	}
}
