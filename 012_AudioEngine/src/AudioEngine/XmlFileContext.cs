/*
 * Tracks a 020 sound card's firmware version and programs new firmware through a USB cable.
 * QuoteTreeNode takes the connected card's variant and version, compares the version with one read
 * from a file beside the executable, and publishes a status row via VersionDataFunction.
 * QuoteResource clears that state on disconnect. A button press reaches
 * FirmwareUpdateFunction.Input, which takes a process-wide busy flag, snapshots the state and
 * programs the card on a background thread. The static tables, keyed by hardware variant, name the
 * files and device sets used.
 */
namespace AudioEngine
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AudioEngineLib.UsbBlaster;
	using PRIRORA.UtilsLib;
	using RalneRen = PRIRORA.RalneRen;

	// from audio engine used for pushing firmware updates
	internal sealed class XmlFileContext : DspSoundCardFirmwareUpdater
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

		/// <summary>
		/// Subfolder of the executable's directory that holds both the version files and the
		/// programmer files.
		/// </summary>
		private const string FirmwareFolder = "MadiMaxFirmware";

		/// <summary>
		/// Zero means no required version is known; QuoteTreeNode and QuoteResource reset it before
		/// doing anything else.
		/// </summary>
		private uint requiredVersion;

		private readonly VersionDataFunction versionData;

		private readonly FirmwareUpdateFunction firmwareUpdate;

		private readonly string dspDisplayName;

		/// <summary>
		/// Programmer file for each variant, passed with the chosen cable to DiskTree.LoadMenu.
		/// Hw1200Rev0 and Hw1200Rev1 share one file, and a variant missing here fails the update.
		/// </summary>
		private static readonly Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
		{
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1020Rev0, "MADIMax.cdf" },
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev0, "MADIMax_5CGXFC9E7F31C8N.cdf" },
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev1, "MADIMax_5CGXFC9E7F31C8N.cdf" }
		};

		/// <summary>
		/// Version file for each variant, read by ReadRequiredVersion; a variant missing here
		/// yields a required version of 0.
		/// </summary>
		private static readonly Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> versionFiles = new Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
		{
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1020Rev0, "MADIMax_version.txt" },
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev0, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
			{ RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev1, "MADIMax_version_5CGXFC9E7F31C8N.txt" }
		};

		/// <summary>
		/// Alternative sets of device names for each variant. FindCable accepts a cable that
		/// reports every name in at least one set, so Hw1020Rev0 matches either of its two pairs.
		/// </summary>
		private static readonly Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>> firmwareDevices = new Dictionary<RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
		{
			{
				RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1020Rev0,
				new List<string[]>
				{
					new[] { "EP4CGX75", "5M1270Z/EPM1270" },
					new[] { "EP4CGX50", "5M1270Z/EPM1270" }
				}
			},
			{
				RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev0,
				new List<string[]> { new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } }
			},
			{
				RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1200Rev1,
				new List<string[]> { new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } }
			}
		};

		/// <summary>
		/// The fields that SendVersionData reads are set before versionData is built and used. As a
		/// result, the first row shows the display name, Hw1020Rev0 and the not-connected status.
		/// </summary>
		public XmlFileContext(string namePrefix, string dspDisplayName) : base(namePrefix, dspDisplayName)
		{
			this.dspDisplayName = dspDisplayName;
			this.HardwareVariant = RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1020Rev0;
			this.CurrentVersion = 0U;
			this.RequiredVersion = 0U;
			this.versionData = new VersionDataFunction(namePrefix, this);
			this.versionData.SendVersionData(string.Empty, string.Empty, "Error: Not connected", false);
			this.firmwareUpdate = new FirmwareUpdateFunction(namePrefix, this);
		}

		private uint RequiredVersion
		{
			get
			{
				return this.requiredVersion;
			}
			set
			{
				this.requiredVersion = value;
			}
		}

		private string DspDisplayName
		{
			get
			{
				return this.dspDisplayName;
			}
		}

		/// <summary>
		/// Publishes one status row, chosen by the first check that fails: unsupported variant,
		/// missing required version, invalid current version, up to date, or update offered.
		/// </summary>
		internal override void QuoteTreeNode(RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
		{
			this.HardwareVariant = hardwareVariant;
			this.CurrentVersion = currentVersion;
			// Cleared first so that an early return never leaves behind a required version from an
			// earlier card.
			this.RequiredVersion = 0U;
			if (!RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
			{
				XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, this.DspDisplayName + " unsupported sound card hardware variant: " + this.HardwareVariant.ToDescription());
				this.versionData.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
				return;
			}

			// A result of 0 covers every failure in ReadRequiredVersion: update files not
			// accessible, unknown variant, unreadable file, or a missing or unparsable second
			// line.
			this.RequiredVersion = this.ReadRequiredVersion();
			if (this.RequiredVersion == 0U)
			{
				this.versionData.SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
				return;
			}

			// 0U and 1U treated as invalid versions
			if (this.CurrentVersion == 0U || this.CurrentVersion == 1U)
			{
				XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, this.DspDisplayName + " 020 card firmware current version is missing: " + this.CurrentVersion);
				this.versionData.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
				return;
			}

			string text = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
			string text2 = this.RequiredVersion.ToString(CultureInfo.InvariantCulture);
			// Only equality counts as current, and any difference, newer or older, offers the
			// update. For example, current 41 with required 42 enables the button, while 42 with
			// 42 shows Up to date.
			if (this.CurrentVersion == this.RequiredVersion)
			{
				this.versionData.SendVersionData(text, text2, "Up to date", false);
				return;
			}

			this.versionData.SendVersionData(text, text2, "Press and hold button to start update (refer to install notes)", true);
		}

		/// <summary>
		/// Returns to the state the constructor sets up. A later update request therefore copies
		/// versions of 0 and fails one of its checks.
		/// </summary>
		internal override void QuoteResource()
		{
			this.HardwareVariant = RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw1020Rev0;
			this.CurrentVersion = 0U;
			this.RequiredVersion = 0U;
			this.versionData.SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
		}

		/// <summary>
		/// Reports read and parse failures as 0 instead of throwing.
		/// </summary>
		private uint ReadRequiredVersion()
		{
			uint result;
			// When update files may not be accessed, the result is 0, so QuoteTreeNode reports a
			// missing update file.
			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				string text;
				if (!XmlFileContext.versionFiles.TryGetValue(this.HardwareVariant, out text))
				{
					XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, this.DspDisplayName + " unsupported sound card hardware variant: " + this.HardwareVariant.ToDescription());
					result = 0U;
				}
				else
				{
					string path = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, XmlFileContext.FirmwareFolder, text);
					try
					{
						using (StreamReader streamReader = new StreamReader(path))
						{
							// The first line is skipped; only the second line holds the version,
							// so a second line of "42" gives 42.
							streamReader.ReadLine();
							string text2 = streamReader.ReadLine();
							if (text2 != null)
							{
								// uint.Parse uses the current culture and throws on empty,
								// non-numeric or out-of-range text; the catch below logs that, and
								// the method returns 0.
								uint num = uint.Parse(text2);
								return num;
							}
						}
					}
					catch (Exception e)
					{
						XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", new object[] { path, e.Message });
					}
				}
				// Reached when the file has no second line or reading failed.
				result = 0U;
			}
			else
			{
				result = 0U;
			}
			return result;
		}

		private sealed class VersionDataFunction : AssignerFunction
		{
			private readonly XmlFileContext firmwareUpdater;

			private XmlFileContext FirmwareUpdater
			{
				get
				{
					return this.firmwareUpdater;
				}
			}

			public VersionDataFunction(string namePrefix, XmlFileContext firmwareUpdater) : base(namePrefix + "Dsp020CardVersionData", AssignerRegularity.State, 0, 0, DisplayAs.Raw_VersionListEntry, null, InputValidity.InputDisabled, OutputValidity.AlwaysActive, DisplayUnits.NoUnits, LedColourType.NoLedColour, true)
			{
				this.firmwareUpdater = firmwareUpdater;
			}

			public void SendVersionData(string currentVersion, string requiredVersion, string status, bool updateEnabled)
			{
				// Each call sends a list holding one VersionData, whose label joins the display
				// name, the variant's description and "Card". The variant is read at call time,
				// which is why QuoteTreeNode sets it before sending.
				VersionListValueEventArgs e = new VersionListValueEventArgs(new[] { new VersionData(this.FirmwareUpdater.DspDisplayName + " " + this.FirmwareUpdater.HardwareVariant.ToDescription() + " Card", currentVersion, requiredVersion, status, updateEnabled, "Update", 0, 0, 0) });
				this.SendToDisplays(e);
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private sealed class FirmwareUpdateFunction : AssignerFunction
		{
			/// <summary>
			/// Copy of the updater's state taken when the button is pressed. The worker thread
			/// therefore sees values that QuoteTreeNode or QuoteResource can no longer change.
			/// </summary>
			private class UpdateRequest
			{
				private string dspDisplayName;
				private RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant;
				private uint currentVersion;
				private uint requiredVersion;

				public string DspDisplayName
				{
					get
					{
						return this.dspDisplayName;
					}
					set
					{
						this.dspDisplayName = value;
					}
				}

				public RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant
				{
					get
					{
						return this.hardwareVariant;
					}
					set
					{
						this.hardwareVariant = value;
					}
				}

				public uint CurrentVersion
				{
					get
					{
						return this.currentVersion;
					}
					set
					{
						this.currentVersion = value;
					}
				}

				public uint RequiredVersion
				{
					get
					{
						return this.requiredVersion;
					}
					set
					{
						this.requiredVersion = value;
					}
				}
			}

			private readonly XmlFileContext firmwareUpdater;

			private XmlFileContext FirmwareUpdater
			{
				get
				{
					return this.firmwareUpdater;
				}
			}

			public FirmwareUpdateFunction(string namePrefix, XmlFileContext firmwareUpdater) : base(namePrefix + "Dsp020CardFirmwareUpdate", AssignerRegularity.State, 0, 0, DisplayAs.Raw_PushButtonResult, null, InputValidity.InputAlwaysActive, OutputValidity.AlwaysActive, DisplayUnits.NoUnits, LedColourType.NoLedColour, true)
			{
				this.firmwareUpdater = firmwareUpdater;
			}

			protected override void Input(ValueEventArgs e)
			{
				XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, "User requested {0} {1} card firmware update.", new object[]
				{
					this.FirmwareUpdater.DspDisplayName,
					this.FirmwareUpdater.HardwareVariant.ToDescription()
				});
				// PartitionStream.parentUri serves as a shared busy flag. The exchange sets it
				// from 0 to 1 and succeeds only if it was 0, and every return path of
				// RunFirmwareUpdate decrements it back. A press made while an update runs is only
				// logged.
				if (Interlocked.CompareExchange(ref PartitionStream.parentUri, 1, 0) == 0)
				{
					Thread thread = new Thread(this.RunFirmwareUpdate)
					{
						IsBackground = true,
						Name = "Internal " + this.FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
					};
					thread.Start(new UpdateRequest
					{
						DspDisplayName = this.FirmwareUpdater.DspDisplayName,
						HardwareVariant = this.FirmwareUpdater.HardwareVariant,
						CurrentVersion = this.FirmwareUpdater.CurrentVersion,
						RequiredVersion = this.FirmwareUpdater.RequiredVersion
					});
					ThreadManager.Add(thread);
					return;
				}

				XmlFileContext.traceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
			}

			private void SendProgress(bool inProgress, string message, int percent)
			{
				this.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
			}

			/// <summary>
			/// Validates the snapshot and then programs the card. Each early return sends a failed
			/// progress message and releases the busy flag itself, while the finally block releases
			/// it for the programming attempt.
			/// </summary>
			private void RunFirmwareUpdate(object state)
			{
				UpdateRequest request = state as UpdateRequest;
				if (request == null)
				{
					this.SendProgress(false, "Firmware update failed", 0);
					Interlocked.Decrement(ref PartitionStream.parentUri);
					return;
				}

				string text = request.DspDisplayName + " 020 card";
				if (!RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(request.HardwareVariant))
				{
					this.SendProgress(false, "Firmware update of " + text + " failed - invalid hardware revision", 0);
					Interlocked.Decrement(ref PartitionStream.parentUri);
					return;
				}

				if (request.CurrentVersion == 0U || request.RequiredVersion == 0U)
				{
					this.SendProgress(false, "Firmware update of " + text + " failed - invalid current or required version", 0);
					Interlocked.Decrement(ref PartitionStream.parentUri);
					return;
				}

				List<string[]> list;
				if (!XmlFileContext.firmwareDevices.TryGetValue(request.HardwareVariant, out list))
				{
					this.SendProgress(false, "Firmware update of " + text + " failed - unknown firmware devices", 0);
					Interlocked.Decrement(ref PartitionStream.parentUri);
					return;
				}

				string text2;
				if (!XmlFileContext.programmerFiles.TryGetValue(request.HardwareVariant, out text2))
				{
					this.SendProgress(false, "Firmware update of " + text + " failed - unknown programmer file", 0);
					Interlocked.Decrement(ref PartitionStream.parentUri);
					return;
				}

				try
				{
					this.SendProgress(true, "Starting firmware update of " + text, 0);
					// FindCable throws CableException when no cable qualifies, and the first catch
					// turns that into a cable-not-found message.
					string cableName = FirmwareUpdateFunction.FindCable(list);
					XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, string.Concat(new object[]
					{
						"Writing new ",
						text,
						" firmware: revision=",
						request.HardwareVariant,
						", current version=",
						request.CurrentVersion,
						", required version=",
						request.RequiredVersion
					}));
					// Progress uses fixed steps: 0 at start, 50 before programming, then 100 on
					// success or 0 on failure.
					this.SendProgress(true, "Updating " + text + " firmware", 50);
					// DiskTree.LoadMenu receives the cable name and the full path of the variant's
					// programmer file; its bool result decides between the finished and
					// programming-error messages.
					if (DiskTree.LoadMenu(cableName, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, XmlFileContext.FirmwareFolder, text2)))
					{
						XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, "Update of " + text + " firmware finished.");
						this.SendProgress(false, "Firmware update of " + text + " finished (power cycle required)", 100);
					}
					else
					{
						XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + text + " firmware failed.");
						this.SendProgress(false, "Firmware update of " + text + " failed - programming error", 0);
					}
				}
				catch (CableException ex)
				{
					XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + text + " firmware failed with: {0}", new object[] { ex.Message });
					this.SendProgress(false, "Firmware update of " + text + " failed - cable not found", 0);
				}
				catch (Exception ex2)
				{
					XmlFileContext.traceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + text + " firmware failed with: {0}", new object[] { ex2.Message });
					this.SendProgress(false, "Firmware update of " + text + " failed", 0);
				}
				finally
				{
					// Runs after success, after a programming failure and after both catches, so
					// the flag is freed once per accepted request.
					Interlocked.Decrement(ref PartitionStream.parentUri);
				}
			}

			/// <summary>
			/// Returns the key of the first cable, in dictionary enumeration order, on which every
			/// name of any one device set appears. Names are compared by exact string equality with
			/// the list the cable reports.
			/// </summary>
			private static string FindCable(List<string[]> deviceSets)
			{
				Dictionary<string, List<string>> cables;
				// DiskTree.UncheckStream fills a map from each cable name to the device names
				// found on it; a false result aborts with CableException.
				if (!DiskTree.UncheckStream(out cables))
				{
					throw new CableException("Could not read USB Blaster info.");
				}

				foreach (KeyValuePair<string, List<string>> cable in cables)
				{
					XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, "Looking on cable: " + cable.Key);
					foreach (string[] devices in deviceSets)
					{
						XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, devices.Aggregate("Looking for devices:", (message, deviceName) => message + " " + deviceName));
						// Counting matches and comparing the count with the set size requires
						// every name. For example, on a cable reporting EP4CGX50 and
						// 5M1270Z/EPM1270, the first Hw1020Rev0 set counts 1 of 2 and fails, while
						// the second counts 2 and wins.
						if (devices.Count(deviceName => cable.Value.Contains(deviceName)) == devices.Length)
						{
							XmlFileContext.traceSource.TraceEvent(TraceEventType.Information, 0, "Found cable: {0}", new object[] { cable.Key });
							return cable.Key;
						}
					}
				}
				// Reached when no cable carries a complete set, including when the map is empty.
				throw new CableException("Could not find cable with the required devices.");
			}
		}
	}
}
