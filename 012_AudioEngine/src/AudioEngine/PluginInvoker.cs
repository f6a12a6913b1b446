/*
 * Tracks the firmware version of two internal cards, compares each with a required version read
 * from a text file beside the executable, and offers an update when they differ. The constructor
 * reads the required version once and hands OnVersionMessage to the DSP connections with id 67.
 * Each incoming message from the active connection stores one version per card through
 * SetCurrentVersion, which publishes a status row through that card's VersionFunction. A user
 * request on an UpdateFunction starts a background thread that programs the card from the firmware
 * file. LineSite.activeSession is shared across both cards, so only one update runs at a time.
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
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioEngineLib.UsbBlaster;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal class PluginInvoker
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);

        private const string firmwareDirectory = "Firmware051";
        private const string firmwareFile = "Firmware051.cdf";
        private const string versionFile = "Firmware051_version.txt";

        private readonly DspConnections dspConnections;

        /// <summary>
        /// Zero means no required version is known: update files are not accessible, or the version
        /// file is missing, short or unparsable.
        /// </summary>
        private readonly uint requiredVersion;
        /// <summary>
        /// Indexed by card number 0 or 1; any other index throws IndexOutOfRangeException here and
        /// in the other per-card arrays.
        /// </summary>
        private readonly uint[] currentVersions = new uint[2];

        private readonly VersionFunction[] versionFunctions = new VersionFunction[2];
        private readonly UpdateFunction[] updateFunctions = new UpdateFunction[2];

        public PluginInvoker(DspConnections connections)
        {
            dspConnections = connections;

            versionFunctions[0] = new VersionFunction(0);
            versionFunctions[1] = new VersionFunction(1);

            updateFunctions[0] = new UpdateFunction(0, this, dspConnections);
            updateFunctions[1] = new UpdateFunction(1, this, dspConnections);

            // Read only once, so a version file changed later is not seen by this instance.
            requiredVersion = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, firmwareDirectory, versionFile));

            dspConnections.DisconnectContext(67, OnVersionMessage);
        }

        /// <summary>
        /// Setting both cards to 0 makes each VersionFunction send an empty version list, which
        /// clears both rows on the displays.
        /// </summary>
        public void IncreaseSolution()
        {
            SetCurrentVersion(0, 0);
            SetCurrentVersion(1, 0);
        }

        /// <summary>
        /// Returns the version last stored for the card, or 0 if none has been reported since
        /// construction or the last reset.
        /// </summary>
        public uint ConnectPane(int card)
        {
            return currentVersions[card];
        }

        public uint ProcessDrive => requiredVersion;

        /// <summary>
        /// The checks run in order and the first match wins: no current version, then missing
        /// required version, then equal versions, else an update is offered. For example current 5
        /// and required 7 sends "Press and hold…" with updateAvailable true, while current 0 and
        /// required 0 takes the first branch.
        /// </summary>
        private void SetCurrentVersion(int card, uint version)
        {
            currentVersions[card] = version;

            string cardName = $"Internal 051 Card {card + 1}";

            if (currentVersions[card] == 0)
            {
                // The name and status passed here are not shown, because SendVersion sends an
                // empty list whenever the current version is 0.
                versionFunctions[card].SendVersion("", currentVersions[card], requiredVersion,
                    "Error: No current version", false);
                return;
            }

            if (requiredVersion == 0)
            {
                versionFunctions[card].SendVersion(cardName, currentVersions[card], requiredVersion,
                    "Error: Missing update file", false);
                return;
            }

            if (currentVersions[card] == requiredVersion)
            {
                versionFunctions[card].SendVersion(cardName, currentVersions[card], requiredVersion,
                    "Up to date", false);
                return;
            }

            versionFunctions[card].SendVersion(cardName, currentVersions[card], requiredVersion,
                "Press and hold button to start update (refer to install notes)", true);
        }

        private void OnVersionMessage(ActivityInvoker message)
        {
            // Messages from any other connection are ignored so a standby source cannot overwrite
            // the versions.
            if (dspConnections.MessageSourceIsActiveConnection(message.CloneForm))
            {
                // Two successive CleanDisk calls supply the values for card 0 and then card 1, so
                // swapping these lines would swap the cards.
                SetCurrentVersion(0, message.CleanDisk());
                SetCurrentVersion(1, message.CleanDisk());
            }
        }

        /// <summary>
        /// The file's first line is skipped and its second line is parsed as an unsigned integer.
        /// Any failure, such as a missing file or a negative or non-numeric value, is logged and
        /// leaves the result 0, and a file with fewer than two lines also gives 0.
        /// </summary>
        private static uint ReadRequiredVersion(string path)
        {
            uint version = 0;

            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var reader = new StreamReader(path))
                    {
                        // Skip the first line.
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
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ReadRequiredVersion: file '" + path + "' failed with '" + ex.Message + "'");
                }
            }

            return version;
        }

        /// <summary>
        /// Display-only parameter that carries one card's version row; it ignores user input.
        /// </summary>
        private class VersionFunction : AssignerFunction
        {
            public VersionFunction(int card)
                : base("Internal051CardFirmwareVersionData", AssignerRegularity.Parameter, 0, card,
                    DisplayAs.Version, null)
            {
            }

            internal void SendVersion(string name, uint currentVersion, uint requiredVersion,
                string status, bool updateAvailable)
            {
                string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
                // A required version of 0 is shown as blank rather than as "0".
                if (requiredVersion == 0)
                {
                    required = "";
                }

                VersionListValueEventArgs args;
                string current = currentVersion.ToString(CultureInfo.InvariantCulture);
                // A current version of 0 sends an empty list instead of a row.
                if (currentVersion > 0)
                {
                    args = new VersionListValueEventArgs(new[]
                    {
                        new VersionData(name, current, required, status, updateAvailable,
                            "Update", 0, 0, 0)
                    });
                }
                else
                {
                    args = new VersionListValueEventArgs();
                }

                SendToDisplays(args);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Impulse parameter that starts a firmware update for one card when pressed.
        /// </summary>
        private class UpdateFunction : AssignerFunction
        {
            private readonly PluginInvoker owner;

            private readonly int card;

            private readonly DspConnections connections;

            public UpdateFunction(int card, PluginInvoker owner, DspConnections connections)
                : base("Internal051CardFirmwareUpdate", AssignerRegularity.Parameter, 0, card,
                    DisplayAs.NoDisplay, null, InputValidity.Impulse, OutputValidity.Impulse)
            {
                this.owner = owner;
                this.card = card;
                this.connections = connections;
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    $"User requested internal 051 card {card} firmware update.");

                // The counter moves from 0 to 1 only if no update holds it, so a second press on
                // either card while an update runs only logs a warning.
                if (Interlocked.CompareExchange(ref LineSite.activeSession, 1, 0) == 0)
                {
                    // A background thread does not keep the process alive if it shuts down
                    // mid-update.
                    var updateThread = new Thread(RunUpdate)
                    {
                        IsBackground = true, Name = $"Internal 051 Card {card} Firmware Update"
                    };
                    updateThread.Start();
                    ThreadManager.Add(updateThread);
                    return;
                }

                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as another update is in progress.");
            }

            /// <summary>
            /// Runs in order: show progress, select the card, wait, find a free cable, program the
            /// firmware file, and report success or failure. The finally block always deselects
            /// both cards and releases the update slot; without the decrement, one failed run would
            /// block all later requests.
            /// </summary>
            private void RunUpdate(object state)
            {
                try
                {
                    ThreadManager.Add(null);
                    ShowProgress(true, $"Starting firmware update of internal 051 card {card + 1}", 0);

                    // Only the flag for this card is true.
                    SymbolHelper.ConnectNode(connections.ActiveConnection, card == 0, card == 1);
                    // Fixed pause after selecting the card, before any cable is looked for.
                    Thread.Sleep(4000);

                    // Throws CableException when no usable cable is found, which leads to the
                    // "cable not found" message below.
                    string cableName = DetermineCableName();

                    uint currentVersion = owner.ConnectPane(card);

                    trace.TraceEvent(TraceEventType.Information, 0,
                        $"Writing new internal 051 card firmware to card={card}: current version={currentVersion}, required version={owner.ProcessDrive}");
                    ShowProgress(true, $"Updating firmware of internal 051 card {card + 1}", 50);

                    // A false result is reported as a programming error, and its progress bar is
                    // reset to 0.
                    bool success = SymbolHelper.DisconnectBitmap(cableName,
                        Path.Combine(ProcessUtil.ExecutableDirectory, firmwareDirectory, firmwareFile));
                    if (success)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            $"Update of internal 051 card {card} firmware finished.");
                        ShowProgress(false, $"Firmware update of internal 051 card {card + 1} finished", 100);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"Update of internal 051 card {card} firmware failed.");
                        ShowProgress(false,
                            $"Firmware update of internal 051 card {card + 1} failed - programming error", 0);
                    }
                }
                catch (CableException ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"Update of internal 051 card {card} firmware failed with: {ex.Message}");
                    ShowProgress(false, $"Firmware update of internal 051 card {card + 1} failed - cable not found", 0);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"Update of internal 051 card {card} firmware failed with: {ex.Message}");
                    ShowProgress(false, $"Firmware update of internal 051 card {card + 1} failed", 0);
                }
                finally
                {
                    SymbolHelper.ConnectNode(connections.ActiveConnection, false, false);
                    Interlocked.Decrement(ref LineSite.activeSession);
                }
            }

            private void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// Reads a map from cable name to attached devices and returns a cable with no devices.
            /// For example, with {A:[dev], B:[], C:[]} in enumeration order, B and C are free and
            /// C, the last, is returned.
            /// </summary>
            private static string DetermineCableName()
            {
                Dictionary<string, List<string>> cables;
                if (!SymbolHelper.RebuildPath(out cables))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                // Fixed pause between reading the cable list and using it.
                Thread.Sleep(5000);

                trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"DetermineCableName Read {cables.Count} devices:");
                foreach (KeyValuePair<string, List<string>> cable in cables)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, $" Cable {cable.Key} has {cable.Value.Count} devices:");

                    foreach (string device in cable.Value)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "  Device: " + device);
                    }
                }

                List<KeyValuePair<string, List<string>>> freeCables =
                    cables.Where(c => c.Value.Count == 0).ToList();

                if (freeCables.Count > 0)
                {
                    return freeCables.Last().Key;
                }

                // Reached when every cable has at least one device or none was found.
                throw new CableException("Found 0 cables with no devices.");
            }
        }
    }
}
