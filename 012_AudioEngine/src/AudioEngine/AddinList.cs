/*
 * Reports the firmware state of one DSP sound card of the 020 hardware variants, and programs new
 * firmware onto it. CloneOutline takes a detected variant and current version, reads the required
 * version from a per-variant file, and publishes one status row through the version-data assigner
 * function. OrderMenu resets everything to the disconnected state. A user action on the update
 * function copies the card state into a request and programs the card on a background thread. A
 * shared Interlocked flag lets only one update run at a time. The file ends with plain parameter
 * holders, each with a reset method that its constructor also calls.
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
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;
using Thread = System.Threading.Thread;

namespace AudioEngine
{
    /// <summary>
    /// HardwareVariant and CurrentVersion are inherited from the base class, and only
    /// RequiredVersion is stored here. All three describe the card as last reported to CloneOutline
    /// or OrderMenu.
    /// </summary>
    internal sealed class AddinList : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Output-only function that publishes the single status row. Every state change in this
        /// class ends with a SendVersion call on it.
        /// </summary>
        private readonly VersionDataFunction versionData;

        /// <summary>
        /// Never read again after construction. It exists so its Input override can receive update
        /// requests for this card.
        /// </summary>
        private readonly FirmwareUpdateFunction firmwareUpdate;

        /// <summary>
        /// Static, so every updater instance logs to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace;

        /// <summary>
        /// Subdirectory of the executable directory that holds both the version files and the
        /// programmer files.
        /// </summary>
        private const string FirmwareDirectory = "MadiMaxFirmware";

        private readonly string dspDisplayName;

        /// <summary>
        /// A value of 0 means unknown. CloneOutline then shows an error instead of offering an
        /// update, and RunUpdate refuses to program.
        /// </summary>
        private uint requiredVersion;

        /// <summary>
        /// Programmer file for each variant. RevisionCmod and RevisionBypass share the same file,
        /// and a variant missing here makes RunUpdate fail with "unknown programmer file".
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            programmerFiles;

        /// <summary>
        /// Version file for each variant, with the same sharing between RevisionCmod and
        /// RevisionBypass. A variant missing here makes ReadRequiredVersion return 0.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            versionFiles;

        /// <summary>
        /// Alternative device-name sets for each variant. FindCable accepts a cable only if one
        /// whole set is present on it, and RevisionAdspChp lists two alternative sets.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
            firmwareDevices;

        /// <summary>
        /// Fills the three lookup tables once, before any instance can use them, so they are shared
        /// by all cards.
        /// </summary>
        static AddinList()
        {
            trace = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);
            programmerFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            {
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionAdspChp,
                    "MADIMax.cdf"
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionCmod,
                    "MADIMax_5CGXFC9E7F31C8N.cdf"
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionBypass,
                    "MADIMax_5CGXFC9E7F31C8N.cdf"
                }
            };
            versionFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            {
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionAdspChp,
                    "MADIMax_version.txt"
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionCmod,
                    "MADIMax_version_5CGXFC9E7F31C8N.txt"
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionBypass,
                    "MADIMax_version_5CGXFC9E7F31C8N.txt"
                }
            };
            firmwareDevices =
                new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
                {
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionAdspChp,
                        new List<string[]>
                        {
                            new string[]
                            {
                                "EP4CGX75",
                                "5M1270Z/EPM1270"
                            },
                            new string[]
                            {
                                "EP4CGX50",
                                "5M1270Z/EPM1270"
                            }
                        }
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionCmod,
                        new List<string[]>
                        {
                            new string[]
                            {
                                "5CGTFD9(A5|C5|D5|E5)/..",
                                "5M1270Z/EPM1270"
                            }
                        }
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionBypass,
                        new List<string[]>
                        {
                            new string[]
                            {
                                "5CGTFD9(A5|C5|D5|E5)/..",
                                "5M1270Z/EPM1270"
                            }
                        }
                    }
                };
        }

        public AddinList(string functionPrefix, string displayName)
        {
            // The display name and variant are set before versionData exists, because the
            // SendVersion call below reads both to build its row label.
            dspDisplayName = displayName;
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionAdspChp;
            CurrentVersion = 0U;
            RequiredVersion = 0U;
            versionData = new VersionDataFunction(functionPrefix, this);
            // Publishes a status right away, so displays show "Not connected" before any card has
            // been detected.
            versionData.SendVersion(string.Empty, string.Empty, "Error: Not connected");
            firmwareUpdate = new FirmwareUpdateFunction(functionPrefix, this);
        }

        private string DspDisplayName => dspDisplayName;

        private uint RequiredVersion
        {
            get => requiredVersion;
            set => requiredVersion = value;
        }

        /// <summary>
        /// Picks one of five statuses. Unsupported variant or a required version of 0 gives an
        /// error. A current version of 0 or 1 gives "No current version". Equal versions give "Up
        /// to date". Any other pair offers the update; for example, current 4 and required 5 sets
        /// updateAvailable. The versions are only tested for equality, so a current version above
        /// the required one also offers it.
        /// </summary>
        internal override void CloneOutline(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant
            hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;
            // Cleared first, so an unsupported variant leaves RequiredVersion at 0 and a later
            // RunUpdate rejects the request.
            RequiredVersion = 0U;
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported sound card hardware variant: " +
                    EnumExtensions.ToDescription(HardwareVariant));
                versionData.SendVersion(string.Empty, string.Empty, "Error: No current version");
            }
            else
            {
                RequiredVersion = ReadRequiredVersion();
                // A 0 here covers several cases: update-file access is off, the variant has no
                // version file, the file is missing or unreadable, its second line is absent, or
                // the line does not parse.
                if (RequiredVersion == 0U)
                {
                    versionData.SendVersion(string.Empty, string.Empty, "Error: Missing update file");
                }
                else if ((CurrentVersion == 0U) | (CurrentVersion == 1U))
                {
                    // Both 0 and 1 count as a missing current version. This check runs only after
                    // a required version was found.
                    trace.TraceEvent(TraceEventType.Error, 0,
                        DspDisplayName + " 020 card firmware current version is missing: " + CurrentVersion);
                    versionData.SendVersion(string.Empty, string.Empty, "Error: No current version");
                }
                else
                {
                    // Invariant culture keeps the version text as plain digits whatever the
                    // process locale.
                    var text = CurrentVersion.ToString(CultureInfo.InvariantCulture);
                    var text2 = RequiredVersion.ToString(CultureInfo.InvariantCulture);
                    if (CurrentVersion == RequiredVersion)
                    {
                        versionData.SendVersion(text, text2, "Up to date");
                    }
                    else
                    {
                        // This is the only branch that passes updateAvailable as true.
                        versionData.SendVersion(text, text2,
                            "Press and hold button to start update (refer to install notes)", true);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the card back in the constructor's state. An update requested after this copies
        /// version 0 into its request, so RunUpdate rejects it.
        /// </summary>
        internal override void OrderMenu()
        {
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevisionAdspChp;
            CurrentVersion = 0U;
            RequiredVersion = 0U;
            versionData.SendVersion(string.Empty, string.Empty, "Error: Connection lost");
        }

        /// <summary>
        /// Builds the path from the executable directory, the firmware directory and the variant's
        /// version file. It skips the first line and parses the second as an unsigned integer, so a
        /// file whose second line is "1234" gives 1234. Every failure path returns 0.
        /// </summary>
        private uint ReadRequiredVersion()
        {
            uint result;
            // When this flag is false, no file is touched and the required version stays 0.
            if (!PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                result = 0U;
            }
            else
            {
                if (!versionFiles.TryGetValue(HardwareVariant, out var text))
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        DspDisplayName + " unsupported sound card hardware variant: " +
                        HardwareVariant.ToDescription());
                    result = 0U;
                }
                else
                {
                    var text2 = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, text);
                    try
                    {
                        using (var streamReader = new StreamReader(text2))
                        {
                            // The first line is discarded unread, and only the second line carries
                            // the version.
                            streamReader.ReadLine();
                            var text3 = streamReader.ReadLine();
                            // ReadLine returns null when the file has fewer than two lines, so
                            // control falls through to the 0 result.
                            if (text3 != null)
                            {
                                // Returning inside the using block still disposes the reader.
                                // uint.Parse uses the current culture and throws on text that is
                                // not a non-negative number or that overflows 32 bits.
                                return uint.Parse(text3);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches a missing file, I/O errors and parse failures alike. Each is
                        // logged with the path and message, then mapped to 0.
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "ReadRequiredVersions: file '{0}' failed with '{1}'", new object[] { text2, ex.Message });
                    }

                    result = 0U;
                }
            }

            return result;
        }

        /// <summary>
        /// Assigner function registered under the prefix plus "Dsp020CardVersionData" and shown as
        /// a program table. InputValidity.Never means it only sends values to displays.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            public VersionDataFunction(string functionPrefix, AddinList firmwareUpdater)
                : base(string.Concat(functionPrefix, "Dsp020CardVersionData"), AssignerRegularity.Immediate, 0, 0,
                    DisplayAs.ProgramTable, null, InputValidity.Never, OutputValidity.Always, DisplayUnits.None,
                    default(LedColourType), true)
            {
                this.firmwareUpdater = firmwareUpdater;
            }

            private AddinList FirmwareUpdater => firmwareUpdater;

            /// <summary>
            /// Wraps one VersionData entry in a single-element list. Its label is the display name,
            /// a space, the variant's description, then " Card". The label is built from the
            /// updater's state at the moment of the call.
            /// </summary>
            public void SendVersion(string currentVersion, string requiredVersion, string status,
                bool updateAvailable = false)
            {
                var e = new VersionListValueEventArgs(new[]
                {
                    new VersionData(FirmwareUpdater.DspDisplayName + " " +
                                    EnumExtensions.ToDescription(FirmwareUpdater.HardwareVariant) + " Card",
                        currentVersion, requiredVersion, status, updateAvailable, 0, 0, 0)
                });
                SendToDisplays(e);
            }

            /// <summary>
            /// Left empty because this function accepts no input.
            /// </summary>
            protected override void Input(ValueEventArgs e) { }

            private readonly AddinList firmwareUpdater;
        }

        /// <summary>
        /// Action function registered under the prefix plus "Dsp020CardFirmwareUpdate". Each input
        /// is one update request, and outcomes go back to displays as progress popups.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            public FirmwareUpdateFunction(string functionPrefix, AddinList firmwareUpdater)
                : base(string.Concat(functionPrefix, "Dsp020CardFirmwareUpdate"), AssignerRegularity.Immediate, 0, 0,
                    DisplayAs.Action, null, InputValidity.OnlyOnce, OutputValidity.Always, DisplayUnits.None,
                    default(LedColourType), true)
            {
                this.firmwareUpdater = firmwareUpdater;
            }

            private AddinList FirmwareUpdater => firmwareUpdater;

            /// <summary>
            /// inProgress is true only for intermediate steps. Every final outcome, whether success
            /// or failure, is sent with inProgress false.
            /// </summary>
            private void SendProgress(bool inProgress, string message, int percent = 0)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "User requested {0} {1} card firmware update.", FirmwareUpdater.DspDisplayName,
                    FirmwareUpdater.HardwareVariant.ToDescription());
                // Atomically changes the shared static flag from 0 to 1, and only the caller that
                // saw 0 starts a thread. Because the flag is static, at most one update runs
                // across all cards. RunUpdate's finally block sets it back.
                if (Interlocked.CompareExchange(ref ActionAttribute.outputCollection, 1, 0) == 0)
                {
                    // As a background thread, it does not keep the process alive if the
                    // application exits mid-update.
                    var thread = new Thread(RunUpdate)
                    {
                        IsBackground = true,
                        Name = "Internal " + FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
                    };
                    // The card state is copied into a request object at request time. A
                    // CloneOutline or OrderMenu call during the update then cannot change the
                    // values the running update uses.
                    thread.Start(new UpdateRequest
                    {
                        DspDisplayName = FirmwareUpdater.DspDisplayName,
                        HardwareVariant = FirmwareUpdater.HardwareVariant,
                        CurrentVersion = FirmwareUpdater.CurrentVersion,
                        RequiredVersion = FirmwareUpdater.RequiredVersion
                    });
                    ThreadManager.Add(thread);
                    return;
                }

                // A request arriving while the flag is 1 is only logged. No progress message is
                // sent, so the display gets no reply.
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as another update is in progress.");
            }

            /// <summary>
            /// Checks the request in order: null state, non-020 variant, a zero version, then a
            /// missing device table or programmer file. Each failure sends a final failure message.
            /// The finally block releases the update flag on every path, including exceptions.
            /// </summary>
            private void RunUpdate(object state)
            {
                var obj = state as UpdateRequest;
                try
                {
                    if (obj == null)
                    {
                        SendProgress(false, "Firmware update failed");
                    }
                    else
                    {
                        var text = obj.DspDisplayName + " 020 card";
                        if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(
                            obj.HardwareVariant))
                        {
                            SendProgress(false, "Firmware update of " + text + " failed - invalid hardware revision");
                        }
                        else if ((obj.CurrentVersion == 0U) | (obj.RequiredVersion == 0U))
                        {
                            // Either version being 0 stops the update. For example, a request made
                            // after OrderMenu or with a missing version file fails here.
                            SendProgress(false,
                                "Firmware update of " + text + " failed - invalid current or required version");
                        }
                        else if (!firmwareDevices.TryGetValue(obj.HardwareVariant, out var list))
                        {
                            SendProgress(false, "Firmware update of " + text + " failed - unknown firmware devices");
                        }
                        else if (!programmerFiles.TryGetValue(obj.HardwareVariant, out var text2))
                        {
                            SendProgress(false, "Firmware update of " + text + " failed - unknown programmer file");
                        }
                        else
                        {
                            try
                            {
                                SendProgress(true, "Starting firmware update of " + text);
                                // Throws CableException when the blaster information cannot be
                                // read or no cable matches. Both cases end in the "cable not
                                // found" message below.
                                var text3 = FindCable(list);
                                trace.TraceEvent(TraceEventType.Information, 0,
                                    "Writing new " + text + " firmware: revision=" + obj.HardwareVariant +
                                    ", current version=" + obj.CurrentVersion + ", required version=" +
                                    obj.RequiredVersion);
                                // A fixed 50 percent step; no finer progress is reported while
                                // programming.
                                SendProgress(true, "Updating " + text + " firmware", 50);
                                var cdfPath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory,
                                    FirmwareDirectory, text2);
                                // Passes the found cable and the full programmer file path. The
                                // boolean result alone decides between the finished and
                                // programming-error messages.
                                if (GroupEditor.SelectDockingPane(text3, cdfPath))
                                {
                                    trace.TraceEvent(TraceEventType.Information, 0,
                                        "Update of " + text + " firmware finished.");
                                    SendProgress(false,
                                        "Firmware update of " + text + " finished (power cycle required)", 100);
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0,
                                        "Update of " + text + " firmware failed.");
                                    SendProgress(false, "Firmware update of " + text + " failed - programming error");
                                }
                            }
                            catch (CableException ex)
                            {
                                // Placed before the general catch, so cable lookup failures get
                                // their own message while all other exceptions fall to the next
                                // handler.
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    "Update of " + text + " firmware failed with: {0}", new object[] { ex.Message });
                                SendProgress(false, "Firmware update of " + text + " failed - cable not found");
                            }
                            catch (Exception ex2)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    "Update of " + text + " firmware failed with: {0}", new object[] { ex2.Message });
                                SendProgress(false, "Firmware update of " + text + " failed");
                            }
                        }
                    }
                }
                finally
                {
                    // Sets the flag back to 0 so the next Input can start a new update.
                    Interlocked.Decrement(ref ActionAttribute.outputCollection);
                }
            }

            /// <summary>
            /// Walks the cables in dictionary order and, for each cable, the device sets in list
            /// order. It returns the first cable on which every name of some set is present. For
            /// RevisionAdspChp, a cable with EP4CGX50 and 5M1270Z/EPM1270 fails the first set,
            /// which lacks EP4CGX50, but matches the second.
            /// </summary>
            private static string FindCable(List<string[]> deviceSets)
            {
                // A failed read of the cable information is reported as a CableException, the same
                // as a missing cable.
                if (!GroupEditor.CheckDatabase(out var dictionary))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                foreach (var cable in dictionary)
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Looking on cable: " + cable.Key);
                    foreach (var array in deviceSets)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            array.Aggregate("Looking for devices:", (current, device) => current + " " + device));
                        // The count of present names must equal the set's length, so every name
                        // must be present. An empty set would match any cable, because 0 equals 0.
                        if (array.Count(device => cable.Value.Contains(device)) == array.Length)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0,
                                "Found cable: {0}", new object[] { cable.Key });
                            return cable.Key;
                        }
                    }
                }

                // Reached when no cable matches, including when the cable dictionary is empty.
                throw new CableException("Could not find cable with the required devices.");
            }

            private readonly AddinList firmwareUpdater;

            /// <summary>
            /// Snapshot passed as the thread's start state. RunUpdate reads it back with as, so any
            /// other object becomes null and a generic failure.
            /// </summary>
            private class UpdateRequest
            {
                public string DspDisplayName
                {
                    get => dspDisplayName;
                    set => dspDisplayName = value;
                }

                public ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant
                {
                    get => hardwareVariant;
                    set => hardwareVariant = value;
                }

                public uint CurrentVersion
                {
                    get => currentVersion;
                    set => currentVersion = value;
                }

                public uint RequiredVersion
                {
                    get => requiredVersion;
                    set => requiredVersion = value;
                }

                private string dspDisplayName;

                private ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant;

                private uint currentVersion;

                private uint requiredVersion;
            }
        }
    }

    /// <summary>
    /// Five double values with a reset that sets A through D to 0 and E to 1. The constructor calls
    /// the reset, so a new instance and a reset one are identical.
    /// </summary>
    internal class BuilderType
    {
        public double A
        {
            get => aValue;
            set => aValue = value;
        }

        public double B
        {
            get => bValue;
            set => bValue = value;
        }

        public double C
        {
            get => cValue;
            set => cValue = value;
        }

        public double D
        {
            get => dValue;
            set => dValue = value;
        }

        public double E
        {
            get => eValue;
            set => eValue = value;
        }

        public BuilderType()
        {
            AllocateBookmark();
        }

        public void AllocateBookmark()
        {
            A = 0.0;
            B = 0.0;
            C = 0.0;
            D = 0.0;
            E = 1.0;
        }

        private double aValue;

        private double bValue;

        private double cValue;

        private double dValue;

        private double eValue;
    }

    /// <summary>
    /// Holds an int route and a double level. The reset sets the route to FixedRoutes.SILENCE and
    /// the level to 0, and the constructor uses the same reset.
    /// </summary>
    internal class BitmapList
    {
        public int CheckDatabase
        {
            get => route;
            set => route = value;
        }

        public double SelectDockingPane
        {
            get => level;
            set => level = value;
        }

        public BitmapList()
        {
            RebuildServer();
        }

        public void RebuildServer()
        {
            route = FixedRoutes.SILENCE;
            level = 0.0;
        }

        private int route;

        private double level;
    }

    /// <summary>
    /// Parameter holder whose constructor and DisableDirectory share the same defaults, so a reused
    /// instance returns to its freshly built state. These defaults set W0, Q, Threshold and Slope
    /// to 1, both gains to 0, and the trigger mode to TriggerEitherLevel.
    /// </summary>
    internal class ImageDesigner
    {
        public int Type
        {
            get => type;
            set => type = value;
        }

        public float W0
        {
            get => w0;
            set => w0 = value;
        }

        public float Q
        {
            get => q;
            set => q = value;
        }

        public float GainRangeDb
        {
            get => gainRangeDb;
            set => gainRangeDb = value;
        }

        public float StaticGainDb
        {
            get => staticGainDb;
            set => staticGainDb = value;
        }

        public float Threshold
        {
            get => threshold;
            set => threshold = value;
        }

        public float Slope
        {
            get => slope;
            set => slope = value;
        }

        public float Attack
        {
            get => attack;
            set => attack = value;
        }

        public float Release
        {
            get => release;
            set => release = value;
        }

        public DynamicEqTriggerMode TriggerMode
        {
            get => triggerMode;
            set => triggerMode = value;
        }

        public ImageDesigner()
        {
            DisableDirectory();
        }

        /// <summary>
        /// Writes through the properties rather than the fields. A setter changed to validate would
        /// therefore also apply to these defaults.
        /// </summary>
        public void DisableDirectory()
        {
            Type = 0;
            W0 = 1f;
            Q = 1f;
            GainRangeDb = 0f;
            StaticGainDb = 0f;
            Threshold = 1f;
            Slope = 1f;
            Attack = 0.01f;
            Release = 0.0001f;
            TriggerMode = DynamicEqTriggerMode.TriggerEitherLevel;
        }

        private int type;

        private float w0;

        private float q;

        private float gainRangeDb;

        private float staticGainDb;

        private float threshold;

        private float slope;

        private float attack;

        private float release;

        private DynamicEqTriggerMode triggerMode;
    }

    /// <summary>
    /// Eight float values in the fields value0 to value7. The reset leaves JoinView at 1.01,
    /// DisableDirectory and AllocateStore at 0.5, and all others at 0.
    /// </summary>
    internal class ProjectFactory
    {
        public float CopyConnection
        {
            get => value0;
            set => value0 = value;
        }

        public float JoinView
        {
            get => value1;
            set => value1 = value;
        }

        public float DisableDirectory
        {
            get => value2;
            set => value2 = value;
        }

        public float AllocateStore
        {
            get => value3;
            set => value3 = value;
        }

        public float CleanClient
        {
            get => value4;
            set => value4 = value;
        }

        public float ListStream
        {
            get => value5;
            set => value5 = value;
        }

        public float CloneOutline
        {
            get => value6;
            set => value6 = value;
        }

        public float OrderMenu
        {
            get => value7;
            set => value7 = value;
        }

        public ProjectFactory()
        {
            ReduceAddin();
        }

        /// <summary>
        /// Writes the fields directly, so it skips any logic a property setter might gain. The
        /// constructor calls it, so new and reset instances hold the same values.
        /// </summary>
        public void ReduceAddin()
        {
            value0 = 0f;
            value1 = 1.01f;
            value2 = 0.5f;
            value3 = 0.5f;
            value4 = 0f;
            value5 = 0f;
            value6 = 0f;
            value7 = 0f;
        }

        private float value0;

        private float value1;

        private float value2;

        private float value3;

        private float value4;

        private float value5;

        private float value6;

        private float value7;
    }
}
