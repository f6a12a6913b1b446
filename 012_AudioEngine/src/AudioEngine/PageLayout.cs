/*
 * Tracks one DSP sound card's firmware version against the version named in a file beside the
 * executable, publishes the result as a status entry, and reprograms the card on request.
 * ProcessDrive and PublishEditor, overrides of the base type, hand in the card's hardware variant
 * and reported version or clear them, and each outcome goes out through VersionDataFunction.
 * FirmwareUpdateFunction reacts to button input by taking a flag shared by all updaters, copying
 * the current state into an UpdateRequest and running RunUpdate on a background thread. RunUpdate
 * finds a USB Blaster cable carrying one full set of expected devices, programs the variant's CDF
 * file through ProcessStream.BatchBuildMemory and reports progress popups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal sealed class PageLayout : DspSoundCardFirmwareUpdater
	{
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

        /// <summary>
        /// Folder under the executable directory holding both the version text files and the CDF
        /// programmer files.
        /// </summary>
        private const string FirmwareFolder = "MadiMaxFirmware";

        /// <summary>
        /// CDF filenames per hardware variant.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> ProgrammerFiles
            = new Dictionary<DspSoundCardHardwareVariant, string>
                  {
                      {DspSoundCardHardwareVariant.Unassigned, "MADIMax.cdf"},
                      {DspSoundCardHardwareVariant.SolderedDown1_0, "MADIMax_5CGXFC9E7F31C8N.cdf"},
                      {DspSoundCardHardwareVariant.Socketed3_5, "MADIMax_5CGXFC9E7F31C8N.cdf"},
                  };

        /// <summary>
        /// Update file name per hardware variant.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> VersionFiles
            = new Dictionary<DspSoundCardHardwareVariant, string>
                  {
                      {DspSoundCardHardwareVariant.Unassigned, "MADIMax_version.txt"},
                      {DspSoundCardHardwareVariant.SolderedDown1_0, "MADIMax_version_5CGXFC9E7F31C8N.txt"},
                      {DspSoundCardHardwareVariant.Socketed3_5, "MADIMax_version_5CGXFC9E7F31C8N.txt"}
                  };

        /// <summary>
        /// Which devices we're looking for, based on hardware revision
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, List<string[]>> DeviceSearchLists
            = new Dictionary
                  <DspSoundCardHardwareVariant, List<string[]>>
                  {
                      {
                          DspSoundCardHardwareVariant.Unassigned,
                          new List
                              <string[]>
                          {
                              new[]
                              {
                                  "EP4CGX75",
                                  "5M1270Z/EPM1270"
                              },
                              new[]
                              {
                                  "EP4CGX50",
                                  "5M1270Z/EPM1270"
                              }
                          }
                          },
                      {
                          DspSoundCardHardwareVariant.SolderedDown1_0,
                          new List
                              <string[]>
                          {
                              new[]
                              {
                                  "5CGTFD9(A5|C5|D5|E5)/..",
                                  "5M1270Z/EPM1270"
                              }
                          }
                          },
                      {
                          DspSoundCardHardwareVariant.Socketed3_5,
                          new List
                              <string[]>
                          {
                              new[]
                              {
                                  "5CGTFD9(A5|C5|D5|E5)/..",
                                  "5M1270Z/EPM1270"
                              }
                          }
                          }
                  };

		/// <summary>
		/// Zero means no required version is known; ProcessDrive and PublishEditor clear it first,
		/// and RunUpdate refuses to run while it is zero.
		/// </summary>
		private uint requiredVersion;
		private readonly VersionDataFunction versionData;
		private readonly FirmwareUpdateFunction firmwareUpdate;
	    private readonly string dspDisplayName;

	    /// <summary>
	    /// HardwareVariant and CurrentVersion belong to the base type; here they start as
	    /// Unassigned and 0.
	    /// </summary>
	    public PageLayout(string namePrefix, string displayName)
		{
            dspDisplayName = displayName;
		    HardwareVariant = DspSoundCardHardwareVariant.Unassigned;
		    CurrentVersion = 0;
            RequiredVersion = 0;

			// The display name and variant must already be set here, because SendVersionData
			// builds its label from both; the first status is "Error: Not connected" with no
			// update offered.
			versionData = new VersionDataFunction(namePrefix, this);
			versionData.SendVersionData(String.Empty, String.Empty, "Error: Not connected", false);

			firmwareUpdate = new FirmwareUpdateFunction(namePrefix, this);
		}

        /// <summary>
        /// Required firmware.
        /// </summary>
        private uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }

            set
            {
                requiredVersion = value;
            }
        }

	    /// <summary>
        /// The display name this card should be displayed with on the GUI.
        /// </summary>
        private string DspDisplayName
        {
            get
            {
                return dspDisplayName;
            }
        }

	    /// <summary>
	    /// The outcome is chosen in order: unsupported variant, missing or unreadable version file,
	    /// missing current version, equal versions, otherwise update offered. E.g. a required 12
	    /// with a current 11 offers the update, and a current 12 reports "Up to date".
	    /// </summary>
	    internal override void ProcessDrive(DspSoundCardHardwareVariant variant, uint version)
	    {
            HardwareVariant = variant;
            CurrentVersion = version;
            // Cleared before any check so every early return leaves it at zero, which makes a
            // later update request fail validation.
            RequiredVersion = 0;

            if (!variant.Is020HardwareVariant())
            {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                versionData.SendVersionData(String.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            RequiredVersion = ReadRequiredVersion();

            if (RequiredVersion == 0)
            {
                versionData.SendVersionData(String.Empty, String.Empty, "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 count as no current version here, whereas RunUpdate's own check rejects
            // only 0.
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    DspDisplayName + " 020 card firmware current version is missing: " + CurrentVersion);
                versionData.SendVersionData(String.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            String currentVersion = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            String requiredVersion = RequiredVersion.ToString(CultureInfo.InvariantCulture);

            // Only equality counts as current, so a card newer than the file, e.g. 15 against 12,
            // is still offered the update.
            if (CurrentVersion == RequiredVersion)
            {
                versionData.SendVersionData(currentVersion, requiredVersion, "Up to date", false);
                return;
            }

            versionData.SendVersionData(
                currentVersion,
                requiredVersion,
                "Press and hold button to start update (refer to install notes)",
                true);
		}

	    /// <summary>
	    /// A request copied after this carries version 0, so RunUpdate stops before looking for any
	    /// cable.
	    /// </summary>
	    internal override void PublishEditor()
	    {
            HardwareVariant = DspSoundCardHardwareVariant.Unassigned;
            CurrentVersion = 0;
            RequiredVersion = 0;

            versionData.SendVersionData(String.Empty, String.Empty, "Error: Connection lost", false);
		}

		/// <summary>
		/// Returns 0 when update-file access is off, the variant has no version file, the file
		/// cannot be opened, it has fewer than two lines, or the second line does not parse as an
		/// unsigned integer; otherwise it returns that number, e.g. a second line of 4021 gives
		/// 4021.
		/// </summary>
		private uint ReadRequiredVersion()
		{
			// Read required firmware version from file
			if (ProcessUtil.AccessUpdateFiles)
			{
			    String requiredVersionFilename;
				if (!VersionFiles.TryGetValue(HardwareVariant, out requiredVersionFilename))
				{
                    Tracer.TraceEvent(
                        TraceEventType.Error,
                        0,
                        DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                    return 0;
				}

				String requiredVersionPath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, requiredVersionFilename);

				try
				{
					using (var sr = new StreamReader(requiredVersionPath))
					{
						// The first line is skipped; only the second line holds the version.
						sr.ReadLine();
						String requiredVersion = sr.ReadLine();

						if (requiredVersion != null)
						{
							return uint.Parse(requiredVersion);
						}
					}
				}
				catch (Exception exception)
				{
					// Parse failures land here too, so a malformed number is logged with its path
					// and yields 0.
					Tracer.TraceEvent(
						TraceEventType.Error,
						0,
						"ReadRequiredVersions: file '{0}' failed with '{1}'",
						requiredVersionPath,
						exception.Message);
				}
			}

			return 0;
		}

		/// <summary>
		/// Output-only function: built with InputValidity.Invalid and with an Input that ignores
		/// everything, it only pushes status entries to displays.
		/// </summary>
		private sealed class VersionDataFunction : AssignerFunction
		{
			private readonly PageLayout firmwareUpdater;

			public VersionDataFunction(String namePrefix, PageLayout updater)
				: base(namePrefix + "Dsp020CardVersionData", AssignerRegularity.Fast, 0, 0,
				DisplayAs.SoundCardFirmwareStatus, null,
				InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
			{
				firmwareUpdater = updater;
			}

			private PageLayout FirmwareUpdater
			{
				get
				{
					return firmwareUpdater;
				}
			}

		    /// <summary>
		    /// Sends one VersionData entry labelled with the display name, the variant description
		    /// and "Card", so the variant set just before the call appears in the label;
		    /// updateAvailable tells the display whether an update can be started.
		    /// </summary>
		    public void SendVersionData(String currentVersion, String requiredVersion, String status, Boolean updateAvailable)
			{
				var e = new VersionListValueEventArgs(
					new[]
					{
						new VersionData(
							FirmwareUpdater.DspDisplayName + " " + FirmwareUpdater.HardwareVariant.ToDescription() +
							" Card",
							currentVersion,
							requiredVersion,
							status,
							updateAvailable,
							0,
							0,
							0)
					});

			    SendToDisplays(e);
			}

			protected override void Input(ValueEventArgs e)
			{
			    // Nothing to do here
			}
		}

		/// <summary>
		/// Function behind the update button; each input starts at most one update, gated by the
		/// shared flag.
		/// </summary>
		private sealed class FirmwareUpdateFunction : AssignerFunction
		{
			private readonly PageLayout firmwareUpdater;

			public FirmwareUpdateFunction(String namePrefix, PageLayout updater)
				: base(namePrefix + "Dsp020CardFirmwareUpdate",
					   AssignerRegularity.Fast, 0, 0,
					   DisplayAs.SoundCardUpdateButton, null,
					   InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
			{
				firmwareUpdater = updater;
			}

			private PageLayout FirmwareUpdater
			{
				get
				{
					return firmwareUpdater;
				}
			}

			protected override void Input(ValueEventArgs e)
			{
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "User requested {0} {1} card firmware update.",
                    FirmwareUpdater.DspDisplayName,
                    FirmwareUpdater.HardwareVariant.ToDescription());

				// The shared flag acts as a one-at-a-time lock across all updaters: only a caller
				// that moves it from 0 to 1 starts a thread, and RunUpdate drops it back on every
				// path, so a second press during an update is ignored.
				if (Interlocked.CompareExchange(ref ProjectStream.outputID, 1, 0) == 0)
				{
				    // A background thread does not keep the process alive on exit; the name
				    // carries the card's display name for diagnostics.
				    var projectEditor = new Thread(RunUpdate)
				                        {
				                            IsBackground = true,
				                            Name =
				                                "Internal " + FirmwareUpdater.DspDisplayName +
				                                " 020 Card Firmware Update"
				                        };

				    // The state is copied and passed as the thread argument so that ProcessDrive
				    // or PublishEditor calls during the update do not change what RunUpdate checks
				    // and logs.
				    projectEditor.Start(new UpdateRequest
				                        {
				                            DspDisplayName = FirmwareUpdater.DspDisplayName,
				                            HardwareVariant = FirmwareUpdater.HardwareVariant,
				                            CurrentVersion = FirmwareUpdater.CurrentVersion,
				                            RequiredVersion = FirmwareUpdater.RequiredVersion
				                        });

                    ThreadManager.Add(projectEditor);
				}
                else
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
			}

			private void ShowProgress(bool visible, String message, int percent)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
			}

			/// <summary>
			/// Must release the shared flag exactly once: each early return before the try
			/// decrements it itself, and the finally covers every path inside the try, so a new
			/// return added before the try needs its own decrement and one added inside must not
			/// have one.
			/// </summary>
			private void RunUpdate(object state)
			{
			    var request = state as UpdateRequest;

                // The as cast yields null when the thread was started without an UpdateRequest.
                if (request == null)
                {
                    ShowProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref ProjectStream.outputID);
                    return;
			    }

			    String deviceDescription = request.DspDisplayName + " 020 card";

				if (!request.HardwareVariant.Is020HardwareVariant())
				{
				    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - invalid hardware revision", 0);
				    Interlocked.Decrement(ref ProjectStream.outputID);
					return;
				}

                if (request.CurrentVersion == 0 || request.RequiredVersion == 0)
				{
				    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - invalid current or required version", 0);
				    Interlocked.Decrement(ref ProjectStream.outputID);
					return;
				}

			    // Looked up from the copied variant; SolderedDown1_0 and Socketed3_5 share one
			    // device set, while Unassigned has two.
			    List<string[]> deviceSearchList;
				if (!DeviceSearchLists.TryGetValue(request.HardwareVariant, out deviceSearchList))
				{
				    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - unknown firmware devices", 0);
				    Interlocked.Decrement(ref ProjectStream.outputID);
					return;
				}

			    String programmerFilePath;
				if (!ProgrammerFiles.TryGetValue(request.HardwareVariant, out programmerFilePath))
				{
				    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - unknown programmer file", 0);
				    Interlocked.Decrement(ref ProjectStream.outputID);
					return;
				}

				try
				{
				    // Progress runs 0 at start, 50 before programming and 100 on success; failures
				    // close the popup at 0.
				    ShowProgress(true, "Starting firmware update of " + deviceDescription, 0);

				    // Throws CableException when no suitable cable exists, which the first catch
				    // handles.
				    String cableFound = FindCable(deviceSearchList);

                    Tracer.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Writing new " + deviceDescription + " firmware: revision=" + request.HardwareVariant +
                        ", current version=" + request.CurrentVersion +
                        ", required version=" + request.RequiredVersion);

				    ShowProgress(true, "Updating " + deviceDescription + " firmware", 50);

					// The boolean result picks between the finished message and the
					// programming-error message; the CDF path points into FirmwareFolder.
					if (ProcessStream.BatchBuildMemory(cableFound, Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, programmerFilePath)))
					{
					    Tracer.TraceEvent(
					        TraceEventType.Information,
					        0,
					        "Update of " + deviceDescription + " firmware finished.");

					    ShowProgress(
					        false,
					        "Firmware update of " + deviceDescription + " finished (power cycle required)",
					        100);
					}
					else
					{
					    Tracer.TraceEvent(
					        TraceEventType.Error,
					        0,
					        "Update of " + deviceDescription + " firmware failed.");

					    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - programming error", 0);
					}
				}
			    catch (CableException exception)
				{
			        // Placed ahead of the general catch so cable problems get their own message.
			        Tracer.TraceEvent(
			            TraceEventType.Error,
			            0,
			            "Update of " + deviceDescription + " firmware failed with: {0}",
			            exception.Message);

                    ShowProgress(false, "Firmware update of " + deviceDescription + " failed - cable not found", 0);
				}
				catch (Exception exception)
				{
                    Tracer.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Update of " + deviceDescription + " firmware failed with: {0}",
                        exception.Message);

					ShowProgress(false, "Firmware update of " + deviceDescription + " failed", 0);
				}
				finally
				{
					Interlocked.Decrement(ref ProjectStream.outputID);
				}
			}

            /// <summary>
            /// Asks ProcessStream for a map from cable name to the device names on it, walks the
            /// cables in the dictionary's order and tries every device set on each; the first cable
            /// whose list holds all names of some set is returned. E.g. a cable listing EP4CGX50
            /// and 5M1270Z/EPM1270 fails the first Unassigned set, which needs EP4CGX75, and
            /// matches the second.
            /// </summary>
            private static String FindCable(List<String[]> deviceSearchList)
            {
                Dictionary<String, List<String>> cableDevices;
                if (!ProcessStream.InsertXmlFile(out cableDevices))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                foreach (var cable in cableDevices)
                {
                    // A new matcher per cable; its HasDevice method serves as the predicate for
                    // the Count below.
                    var cableChecker = new CableDeviceMatcher();
                    cableChecker.Cable = cable;

                    Tracer.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Looking on cable: " + cableChecker.Cable.Key);

                    foreach (String[] devices in deviceSearchList)
                    {
                        Tracer.TraceEvent(
                            TraceEventType.Information,
                            0,
                            devices.Aggregate("Looking for devices:", (text, device) => text + " " + device));

                        // Equal counts mean every name in the set was found; names are compared as
                        // whole strings, so an entry like "5CGTFD9(A5|C5|D5|E5)/.." matches only
                        // an identical string and is not treated as a pattern.
                        if (devices.Count(cableChecker.HasDevice) == devices.Length)
                        {
                            Tracer.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "Found cable: {0}",
                                cableChecker.Cable.Key);
                            return cableChecker.Cable.Key;
                        }
                    }
                }

                // Reached when no cable carries a complete set, including when the map is empty.
                throw new CableException("Could not find cable with the required devices.");
            }

			/// <summary>
			/// Plain holder for the state copied at the moment the button was pressed.
			/// </summary>
			private class UpdateRequest
			{
				private String dspDisplayName;
				private DspSoundCardHardwareVariant hardwareVariant;
				private uint currentVersion;
				private uint requiredVersion;

			    public String DspDisplayName
			    {
			        get
			        {
			            return dspDisplayName;
			        }

			        set
			        {
			            dspDisplayName = value;
			        }
			    }

			    public DspSoundCardHardwareVariant HardwareVariant
			    {
			        get
			        {
			            return hardwareVariant;
			        }

			        set
			        {
			            hardwareVariant = value;
			        }
			    }

			    public uint CurrentVersion
			    {
			        get
			        {
			            return currentVersion;
			        }

			        set
			        {
			            currentVersion = value;
			        }
			    }

			    public uint RequiredVersion
			    {
			        get
			        {
			            return requiredVersion;
			        }

			        set
			        {
			            requiredVersion = value;
			        }
			    }
			}

			private sealed class CableDeviceMatcher
			{
				public KeyValuePair<String, List<String>> Cable;

			    internal bool HasDevice(String device)
				{
					// List.Contains with the default string comparer, so the match is exact and
					// case-sensitive.
					return Cable.Value.Contains(device);
				}
			}
		}
    }
}
