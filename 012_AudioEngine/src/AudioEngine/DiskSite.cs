/*
 * Tracks the firmware state of a 020 card and runs its update. At construction it reads the
 * required version for each of two hardware revisions from text files beside the executable, then
 * publishes a "Not connected" status through one assigner function. JoinMemory stores the card's
 * revision and running version, compares them and publishes an error, "Up to date" or an update
 * prompt; SaveView publishes "Connection lost". An input on the second assigner function starts a
 * background thread, one at a time across all cards. The thread finds a cable whose devices match
 * the revision's required set, programs that revision's firmware file and reports progress to
 * displays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class DiskSite : DspSoundCardFirmwareUpdater
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

        private const string FirmwareFolder = "MadiMaxFirmware";
        /// <summary>
        /// Indexed by hardware revision and parallel to VersionFiles: entry 0 serves revision 0 and
        /// entry 1 serves revision 1.
        /// </summary>
        private static readonly string[] FirmwareFiles = { "MADIMax.cdf", "MADIMax_5CGXFC9E7F31C8N.cdf" };
        /// <summary>
        /// Each file has a first line that is skipped and a second line that holds the required
        /// version as a decimal uint.
        /// </summary>
        private static readonly string[] VersionFiles = { "MADIMax_version.txt", "MADIMax_version_5CGXFC9E7F31C8N.txt" };

        /// <summary>
        /// Indexed by hardware revision. Each inner array is one set of device names that must all
        /// appear on a single cable. Revision 0 accepts either of two sets, and revision 1 has one
        /// set.
        /// </summary>
        private static readonly List<string[]>[] RequiredDevices = 
        {
            new List<string[]>
            {
                new [] { "EP4CGX75", "5M1270Z/EPM1270" }, // Gen 0
                new [] { "EP4CGX50", "5M1270Z/EPM1270" } // Gen 1
            },
            new List<string[]>
            {
                new [] { @"5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } // Gen 2
            }
        };

        /// <summary>
        /// One slot per supported hardware revision. A value of 0 means no version could be read,
        /// and JoinMemory reports it as a missing update file.
        /// </summary>
        private readonly uint[] requiredVersions = new uint[2];

        private readonly VersionDataFunction versionFunction;
        private readonly FirmwareUpdateFunction updateFunction;
        private readonly string cardName;

        public DiskSite(string prefix, string cardName)
        {
            // This must be set before the first SendVersion call, because VersionDataFunction
            // builds its display label from cardName.
            this.cardName = cardName;

            CurrentVersion = 0;
            HardwareRevision = 0;

            ReadRequiredVersions();

            versionFunction = new VersionDataFunction(prefix, this);
            // This status stays on the displays until JoinMemory publishes another.
            versionFunction.SendVersion("", "", "Error: Not connected", false);

            updateFunction = new FirmwareUpdateFunction(prefix, this);
        }

        /// <summary>
        /// Looks up requiredVersions by the stored revision, so it only has meaning for revision 0
        /// or 1.
        /// </summary>
        private uint RequiredVersion
        {
            get { return requiredVersions[HardwareRevision]; }
        }

        internal override void JoinMemory(uint hardwareRevision, uint currentVersion)
        {
            // Revision and version are stored before any check, so RequiredVersion and RunUpdate
            // see them even when an error is published below.
            HardwareRevision = hardwareRevision;
            CurrentVersion = currentVersion;

            // Only revisions 0 and 1 have version files, firmware files and device sets. Any
            // higher revision is reported without indexing those arrays.
            if (HardwareRevision > 1)
            {
                Log.TraceEvent(TraceEventType.Error, 0, cardName + " 020 card hardware revision is too new: " + HardwareRevision);
                versionFunction.SendVersion("", "", "Error: Missing update file", false);
                return;
            }

            var requiredVersion = requiredVersions[HardwareRevision];

            // Processing stops after each error send, so the error message stays shown.
            if (requiredVersion == 0)
            {
                versionFunction.SendVersion("", "", "Error: Missing update file", false);
                return;
            }

            // A running version of 0 or 1 is treated as no version reported.
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                Log.TraceEvent(TraceEventType.Error, 0, cardName + " 020 card firmware current version is missing: " + CurrentVersion);
                versionFunction.SendVersion("", "", "Error: No current version", false);
                return;
            }

            var current = CurrentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var required = requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Any mismatch, older or newer, offers the update. Example: with 1234 read from the
            // file and 1200 running, this sends current "1200", required "1234" and canUpdate
            // true. With 1234 running, it sends "Up to date" with canUpdate false.
            if (CurrentVersion == requiredVersion)
                versionFunction.SendVersion(current, required, "Up to date", false);
            else
                versionFunction.SendVersion(current, required, "Press and hold button to start update (refer to install notes)", true);
        }

        internal override void SaveView()
        {
            versionFunction.SendVersion("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Runs once from the constructor. Each slot is reset to 0 first, so a missing file, an
        /// absent second line or a parse failure leaves 0. When ProcessUtil.AccessUpdateFiles is
        /// false, no file is read and every slot stays 0.
        /// </summary>
        private void ReadRequiredVersions()
        {
            // read the available firmware versions for all hardware versions
            for (int i = 0; i < requiredVersions.Length; ++i)
            {
                requiredVersions[i] = 0;

                if (ProcessUtil.AccessUpdateFiles)
                {
                    var path = System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFiles[i]);

                    try
                    {

                        using (var sr = new StreamReader(path))
                        {
                            sr.ReadLine(); // skip comment line
                            var line = sr.ReadLine();
                            // A file holding only the comment line leaves the slot at 0. A
                            // non-numeric line throws and is logged below.
                            if (line != null)
                                requiredVersions[i] = uint.Parse(line);
                        }

                    }
                    catch (Exception ex)
                    {
                        // The error is logged and swallowed, so one unreadable file does not stop
                        // the other revision's file from being read.
                        Log.TraceEvent(TraceEventType.Error, 0,
                            "ReadRequiredVersions: file '{0}' failed with '{1}'", path, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Display-only assigner function that carries the version row. It is declared with no
        /// inputs, so Input does nothing.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            private readonly DiskSite owner;

            public VersionDataFunction(string prefix, DiskSite owner)
                : base(prefix + "Dsp020CardVersionData", AssignerRegularity.InitialisationAndSync,
                       0, 0, DisplayAs.JSTR_ID_CARD_VERSION, null,
                       InputValidity.NO_INPUTS,
                       OutputValidity.VALUE_EVENT_ARGS)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Wraps one VersionData row, labelled with the card name, in a single-element list and
            /// sends it to displays.
            /// </summary>
            public void SendVersion(string currentVersion, string requiredVersion, string status, bool canUpdate)
            {
                var versionData = new VersionData(owner.cardName + " 020 Card",
                    currentVersion, requiredVersion, status, canUpdate, 0, 0, 0);

                var args = new VersionListValueEventArgs(new[] { versionData });

                SendToDisplays(args);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Assigner function whose input starts the update. It also sends progress popups back to
        /// displays.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly DiskSite owner;

            public FirmwareUpdateFunction(string prefix, DiskSite owner)
                : base(prefix + "Dsp020CardFirmwareUpdate", AssignerRegularity.InitialisationAndSync,
                       0, 0, DisplayAs.JSTR_ID_FIRMWARE_UPDATE_STATE, null,
                       InputValidity.VALUE_EVENT_ARGS,
                       OutputValidity.VALUE_EVENT_ARGS)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                // The input value is not inspected, so any input counts as a request.
                Log.TraceEvent(TraceEventType.Information, 0, "User requested {0} 020 card firmware update.", owner.cardName);

                // Atomically moves the shared flag from 0 to 1, and only the caller that makes
                // this change starts a thread. RunUpdate's finally block moves the flag back to 0.
                // Because the flag is static, a second request made during an update is refused,
                // even if it comes from another card.
                if (Interlocked.CompareExchange(ref MethodOptions.previousKeywords, 1, 0) == 0)
                {
                    // IsBackground means this thread does not keep the process alive when the
                    // process exits.
                    var thread = new Thread(RunUpdate)
                    {
                        IsBackground = true,
                        Name = "Internal " + owner.cardName + " 020 Card Firmware Update"
                    };

                    thread.Start();
                    ThreadManager.Add(thread);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            private void SendProgress(bool active, string text, int percent)
            {
                SendToDisplays( new ProgressPopupValueEventArgs(active, text, percent));
            }

            /// <summary>
            /// Progress is sent as 0, then 50, then 100 on success or 0 on any failure. The last
            /// message always has active set to false.
            /// </summary>
            private void RunUpdate()
            {
                var card = owner.cardName + " 020 card";

                try
                {
                    SendProgress(true, "Starting firmware update of " + card, 0);

                    // Throws WindowEventArgs when no cable matches, and the first catch block
                    // below handles that.
                    var cable = FindCable();

                    Log.TraceEvent(TraceEventType.Information, 0,
                        "Writing new " + card + " firmware" +
                        ": revision=" + owner.HardwareRevision +
                        ", current version=" + owner.CurrentVersion +
                        ", required version=" + owner.RequiredVersion);

                    SendProgress(true, "Updating " + card + " firmware", 50);

                    // A true result is reported as finished with a power cycle required. A false
                    // result is reported as a programming error.
                    if (IconToken.CheckPath(cable,
                        System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFiles[owner.HardwareRevision])))
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, "Update of " + card + " firmware finished.");
                        SendProgress(false, "Firmware update of " + card + " finished (power cycle required)", 100);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Update of " + card + " firmware failed.");
                        SendProgress(false, "Firmware update of " + card + " failed - programming error", 0);
                    }
                }
                catch (WindowEventArgs e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Update of " + card + " firmware failed with: {0}", e.Message);
                    SendProgress(false, "Firmware update of " + card + " failed - cable not found", 0);
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Update of " + card + " firmware failed with: {0}", e.Message);
                    SendProgress(false, "Firmware update of " + card + " failed", 0);
                }
                finally
                {
                    // Runs on every exit path and releases the flag claimed in Input.
                    Interlocked.Decrement(ref MethodOptions.previousKeywords);
                }
            }

            /// <summary>
            /// Returns the key of the first cable, in enumeration order, whose device list contains
            /// every name of any one required set. Example: for revision 0, a cable listing
            /// EP4CGX50 and 5M1270Z/EPM1270 matches the second set. It throws WindowEventArgs when
            /// the list can't be read or when no cable matches.
            /// </summary>
            private string FindCable()
            {
                var updater = owner;

                Dictionary<string, List<string>> devicesBySerial;
                if (!IconToken.CopyResource(out devicesBySerial))
                    throw new WindowEventArgs("Could not read USB Blaster info.");

                var devicesToFind = RequiredDevices[updater.HardwareRevision];

                foreach (var cable in devicesBySerial)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "Looking on cable: " + cable.Key);

                    foreach (var devices in devicesToFind)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, devices.Aggregate("Looking for devices:", (x, y) => x + " " + y));

                        // Counts how many of the required names the cable lists, so the set
                        // matches only when all of them are present.
                        if (devices.Count(cable.Value.Contains) == devices.Length)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, "Found cable: {0}", cable.Key);
                            return cable.Key;
                        }
                    }
                }

                throw new WindowEventArgs("Could not find cable with the required devices.");
            }
        }
    }
}
