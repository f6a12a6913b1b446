/*
 * Tracks and drives firmware updates for two internal cards, numbered 0 and 1. The constructor
 * reads the required version from a file beside the executable and registers OnVersionMessage
 * under id 67. Each message from the active connection then sets both cards' current versions, and
 * SetCurrentVersion pushes a status row to that card's VersionFunction display. Pressing a card's
 * UpdateFunction button starts a background thread running RunUpdate, gated by the shared
 * ActionAttribute.outputCollection counter so a request arriving while it is nonzero is refused.
 * The per-card arrays are indexed directly by card number, so only 0 and 1 are valid.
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
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Internal 051 card firmware update
    /// </summary>
    internal class ServerOptions
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);
        private const string firmwareFolder = "Firmware051";
        private const string firmwareFile = "Firmware051.cdf";
        private const string versionFile = "Firmware051_version.txt";
        private readonly DspConnections dspConnections;
        private readonly uint requiredVersion;
        /// <summary>
        /// Current version per card; 0 means no version has been reported yet.
        /// </summary>
        private readonly uint[] currentVersions = new uint[2];
        private readonly VersionFunction[] versionFunctions = new VersionFunction[2];
        private readonly UpdateFunction[] updateFunctions = new UpdateFunction[2];

        public ServerOptions(DspConnections connections)
        {
            this.dspConnections = connections;
            this.versionFunctions[0] = new VersionFunction(0);
            this.versionFunctions[1] = new VersionFunction(1);
            this.updateFunctions[0] = new UpdateFunction(0, this, this.dspConnections);
            this.updateFunctions[1] = new UpdateFunction(1, this, this.dspConnections);

            // Work out required version
            this.requiredVersion = ServerOptions.ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, firmwareFolder, versionFile));

            // Until a message with id 67 arrives, both cards keep the version 0 they were created
            // with.
            this.dspConnections.ResolveStub(67, this.OnVersionMessage);
        }

        public void JoinView()
        {
            // Resetting to 0 makes each card's display receive an empty version list, because Show
            // sends no row when the current version is 0.
            this.SetCurrentVersion(0, 0);
            this.SetCurrentVersion(1, 0);
        }

        public uint DisableDirectory(int card)
        {
            // There is no bounds check, so a card other than 0 or 1 throws
            // IndexOutOfRangeException.
            return this.currentVersions[card];
        }

        public uint AllocateStore
        {
            get
            {
                return this.requiredVersion;
            }
        }

        private void SetCurrentVersion(int card, uint version)
        {
            this.currentVersions[card] = version;
            // The shown name is one-based, so card 0 appears as "Internal 051 Card 1".
            string name = string.Format("Internal 051 Card {0}", card + 1);

            // The order of checks matters: an unknown current version wins over a missing file.
            // For example, current 5 and required 0 gives "Missing update file", current 5 and
            // required 5 gives "Up to date", and current 4 or 6 with required 5 enables the update
            // button, since any mismatch counts.
            if (this.currentVersions[card] == 0)
            {
                this.versionFunctions[card].Show(string.Empty, this.currentVersions[card], this.requiredVersion, "Error: No current version", false);
            }
            else if (this.requiredVersion == 0)
            {
                this.versionFunctions[card].Show(name, this.currentVersions[card], this.requiredVersion, "Error: Missing update file", false);
            }
            else if (this.currentVersions[card] == this.requiredVersion)
            {
                this.versionFunctions[card].Show(name, this.currentVersions[card], this.requiredVersion, "Up to date", false);
            }
            else
            {
                this.versionFunctions[card].Show(name, this.currentVersions[card], this.requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        private void OnVersionMessage(BookmarkSet message)
        {
            // Messages from any connection other than the active one are ignored.
            if (this.dspConnections.MessageSourceIsActiveConnection(message.ResolveStub))
            {
                // Each card takes the result of its own separate CleanDatabase call.
                this.SetCurrentVersion(0, message.CleanDatabase());
                this.SetCurrentVersion(1, message.CleanDatabase());
            }
        }

        private static uint ReadRequiredVersion(string path)
        {
            uint retval = 0;
            // When update files may not be accessed, the file is never opened and 0 is returned,
            // which shows as "Missing update file".
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        // The first line is skipped, and the version is read from the second line.
                        // A file with fewer than two lines leaves the result at 0.
                        sr.ReadLine();
                        string required = sr.ReadLine();
                        if (required != null)
                        {
                            // Text that is not a valid unsigned number throws FormatException or
                            // OverflowException, which the catch below turns into a logged error
                            // and a result of 0.
                            retval = Convert.ToUInt32(required);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '" + path + "' failed with '" + ex.Message + "'");
                }
            }

            return retval;
        }

        /// <summary>
        /// An assigner function of the firmware version string
        /// </summary>
        private class VersionFunction : AssignerFunction
        {
            public VersionFunction(int card)
                : base("Internal051CardFirmwareVersionData", AssignerRegularity.Constant, 0, card, DisplayAs.VersionListDisplay, null, InputValidity.None, OutputValidity.SingleElementOut, DisplayUnits.NoUnits, LedColourType.None, true)
            {
            }

            internal void Show(string name, uint currentVersion, uint requiredVersion, string status, bool canUpdate)
            {
                // A required version of 0 means there is no update file, so it is shown as blank
                // rather than "0".
                string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
                if (requiredVersion == 0)
                {
                    required = string.Empty;
                }

                VersionListValueEventArgs vel;
                string current = currentVersion.ToString(CultureInfo.InvariantCulture);
                // With no current version, an empty list is sent so the display shows no row for
                // this card.
                if (currentVersion > 0)
                {
                    vel = new VersionListValueEventArgs(new[] { new VersionData(name, current, required, status, canUpdate, 0, 0, 0) });
                }
                else
                {
                    vel = new VersionListValueEventArgs();
                }

                this.SendToDisplays(vel);
            }

            /// <summary>
            /// The version display takes no input, so this does nothing.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// An assigner function to perform the firmware update
        /// </summary>
        private class UpdateFunction : AssignerFunction
        {
            private readonly ServerOptions owner;

            private readonly int card;

            private readonly DspConnections connections;

            public UpdateFunction(int card, ServerOptions owner, DspConnections connections)
                : base("Internal051CardFirmwareUpdate", AssignerRegularity.Constant, 0, card, DisplayAs.FirmwareUpdateButton, null, InputValidity.ON, OutputValidity.SingleElementOut, DisplayUnits.NoUnits, LedColourType.None, true)
            {
                this.owner = owner;
                this.card = card;
                this.connections = connections;
            }

            protected override void Input(ValueEventArgs e)
            {
                Log.TraceEvent(TraceEventType.Information, 0, string.Format("User requested internal 051 card {0} firmware update.", this.card));

                // The counter is set to 1 only if it was 0, and the old value is returned. A
                // nonzero result means another update, on either card, still holds it.
                if (Interlocked.CompareExchange(ref ActionAttribute.outputCollection, 1, 0) == 0)
                {
                    // RunUpdate matches the object-parameter thread signature, and Start() passes
                    // it null. IsBackground keeps this thread from holding the process open.
                    Thread thread = new Thread(this.RunUpdate)
                    {
                        IsBackground = true,
                        Name = string.Format("Internal 051 Card {0} Firmware Update", this.card)
                    };
                    thread.Start();
                    ThreadManager.Add(thread);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            private void RunUpdate(object state)
            {
                try
                {
                    ThreadManager.Add((string)null);
                    this.ShowProgress(true, string.Format("Starting firmware update of internal 051 card {0}", this.card + 1), 0);

                    // The flag for the card being updated is passed as true. The finally block
                    // repeats the call with both flags false, so it is undone even when the update
                    // fails.
                    GroupEditor.DisconnectBitmap(this.connections.ActiveConnection, this.card == 0, this.card == 1);
                    Thread.Sleep(4000);

                    // This throws CableException when no suitable cable is found, which ends in
                    // the "cable not found" message below.
                    string cable = UpdateFunction.DetermineCableName();

                    // The current version is read here only for the log line.
                    uint current = this.owner.DisableDirectory(this.card);
                    Log.TraceEvent(TraceEventType.Information, 0, string.Format("Writing new internal 051 card firmware to card={0}: current version={1}, required version={2}", this.card, current, this.owner.AllocateStore));
                    this.ShowProgress(true, string.Format("Updating firmware of internal 051 card {0}", this.card + 1), 50);

                    // Progress is shown at 50% before programming starts. On success the popup
                    // closes at 100%, and on failure it closes at 0% with a programming error
                    // message.
                    if (GroupEditor.SelectDockingPane(cable, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, firmwareFolder, firmwareFile)))
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, string.Format("Update of internal 051 card {0} firmware finished.", this.card));
                        this.ShowProgress(false, string.Format("Firmware update of internal 051 card {0} finished", this.card + 1), 100);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed.", this.card));
                        this.ShowProgress(false, string.Format("Firmware update of internal 051 card {0} failed - programming error", this.card + 1), 0);
                    }
                }
                catch (UsbBlaster.CableException ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", this.card, ex.Message));
                    this.ShowProgress(false, string.Format("Firmware update of internal 051 card {0} failed - cable not found", this.card + 1), 0);
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", this.card, ex.Message));
                    this.ShowProgress(false, string.Format("Firmware update of internal 051 card {0} failed", this.card + 1), 0);
                }
                finally
                {
                    // This runs on success, failure or exception alike. The decrement returns the
                    // counter to 0, so a later button press can start a new update.
                    GroupEditor.DisconnectBitmap(this.connections.ActiveConnection, false, false);
                    Interlocked.Decrement(ref ActionAttribute.outputCollection);
                }
            }

            private void ShowProgress(bool visible, string text, int percent)
            {
                this.SendToDisplays(new ProgressPopupValueEventArgs(visible, text, percent));
            }

            private static string DetermineCableName()
            {
                Dictionary<string, List<string>> cables;
                // If the cable information cannot be read, CableException is thrown straight back
                // to RunUpdate.
                if (!GroupEditor.CheckDatabase(out cables))
                {
                    throw new UsbBlaster.CableException("Could not read USB Blaster info.");
                }

                // Adds a fixed five-second wait after the cable list is read, on top of the four
                // seconds RunUpdate already waited.
                Thread.Sleep(5000);

                Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("DetermineCableName Read {0} devices:", cables.Count));
                foreach (KeyValuePair<string, List<string>> cable in cables)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, string.Format(" Cable {0} has {1} devices:", cable.Key, cable.Value.Count));
                    foreach (string device in cable.Value)
                    {
                        Log.TraceEvent(TraceEventType.Verbose, 0, "  Device: " + device);
                    }
                }

                // Only cables reporting zero devices are candidates. The last one in the
                // dictionary's enumeration order is chosen, so for A with one device, B with none
                // and C with none, C is returned.
                List<KeyValuePair<string, List<string>>> noDevices = cables.Where(c => c.Value.Count == 0).ToList();
                if (noDevices.Count > 0)
                {
                    return noDevices.Last().Key;
                }

                // Reaching this point means every cable listed at least one device, or the list
                // was empty.
                throw new UsbBlaster.CableException("Found 0 cables with no devices.");
            }
        }
    }
}
