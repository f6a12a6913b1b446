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
using PRIRORA.NetworkUtilsLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils.Network;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    ///     This class provides the Assigner interface for the Internal051 card firmware update.
    /// </summary>
    internal class EditorSettings
    {
        private const string FirmwareFolder = "Firmware051";
        private const string FirmwareFile = "Firmware051.cdf";
        private const string VersionFile = "Firmware051_version.txt";
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);
        private readonly DspConnections dspEngine;
        /// <summary>
        /// Indexed by card number, 0 or 1; a value of 0 means the card has not reported a version
        /// yet.
        /// </summary>
        private readonly uint[] cardVersions = new uint[2];
        private readonly VersionDataFunction[] versionFunctions = new VersionDataFunction[2];
        private readonly uint requiredVersion;
        private readonly UpdateFunction[] updateFunctions = new UpdateFunction[2];

        /// <summary>
        ///     Construct an instance of this class.
        /// </summary>
        /// <param name="engine">Dsp Engine to interact with.</param>
        public EditorSettings(DspConnections engine)
        {
            dspEngine = engine;
            versionFunctions[0] = new VersionDataFunction(0);
            versionFunctions[1] = new VersionDataFunction(1);
            updateFunctions[0] = new UpdateFunction(0, this, dspEngine);
            updateFunctions[1] = new UpdateFunction(1, this, dspEngine);
            // Read once at construction, so a changed version file only takes effect after a
            // restart. 0 here means the file was missing, unreadable or not permitted.
            requiredVersion = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFile));

            // Version messages with config 67 arrive through OnVersionMessage and refresh both
            // cards.
            dspEngine.OrderConfig(67, new RegistryStack(OnVersionMessage));
        }

        /// <summary>
        ///     Resets the version display of both cards.
        /// </summary>
        public void DeployMenu()
        {
            // Passing 0 puts each card into the "no current version" state, which clears its
            // display row.
            CheckCard(0, 0);
            CheckCard(1, 0);
        }

        /// <summary>
        ///     Returns the current version of the co-processor in the Internal051 card.
        /// </summary>
        /// <param name="card">Which card to do this for.</param>
        /// <returns>A UInt32.  0 means unknown.</returns>
        public uint PublishPartition(int card)
        {
            return cardVersions[card];
        }

        /// <summary>
        ///     Returns the version that the source file has.
        /// </summary>
        /// <returns>A UInt32;  0 means source not known.</returns>
        public uint RemoveTeltanex => requiredVersion;

        /// <summary>
        ///     Checks to see if an update is necessary for a card.
        /// </summary>
        /// <param name="card">Which card to check.</param>
        /// <param name="deviceVer">What version the card has.</param>
        private void CheckCard(int card, uint deviceVer)
        {
            // Stored before the checks so that PublishPartition returns the latest reported value,
            // even when it is 0.
            cardVersions[card] = deviceVer;

            string cardStr = string.Format("Internal 051 Card {0}", card + 1);

            // The card version is tested first, so a card with no version shows the error even
            // when the update file is also missing.
            if (cardVersions[card] == 0)
            {
                // The name is left empty because SendVersion sends no row for a version of 0,
                // which blanks the display.
                versionFunctions[card].SendVersion("", cardVersions[card], requiredVersion, "Error: No current version", false);
            }
            else if (requiredVersion == 0)
            {
                versionFunctions[card].SendVersion(cardStr, cardVersions[card], requiredVersion, "Error: Missing update file", false);
            }
            else if (cardVersions[card] == requiredVersion)
            {
                versionFunctions[card].SendVersion(cardStr, cardVersions[card], requiredVersion, "Up to date", false);
            }
            else
            {
                // Any mismatch offers the update, whether the card is older or newer than the
                // file.
                versionFunctions[card].SendVersion(cardStr, cardVersions[card], requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        ///     Response to callback by Tempest when it receives a message from Audio Engine.
        /// </summary>
        /// <param name="args">The message content.</param>
        private void OnVersionMessage(AspectToken args)
        {
            // Messages from connections other than the active one are ignored, so a standby engine
            // cannot overwrite the shown versions.
            if (dspEngine.MessageSourceIsActiveConnection(args.OrderConfig))
            {
                // The two reads must stay in this order: the first value in the message is card 0
                // and the second is card 1.
                CheckCard(0, args.ToggleImage());
                CheckCard(1, args.ToggleImage());
            }
        }

        /// <summary>
        ///     Reads the version from the second line of the specified file.
        /// </summary>
        /// <param name="nmapFilename">The full path and filename of the update file.</param>
        /// <returns>UInt32 containing encoded version number.</returns>
        private static uint ReadRequiredVersion(string nmapFilename)
        {
            var result = 0u;

            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using(StreamReader reader = new StreamReader(nmapFilename))
                    {
                        // The first line is skipped; the version is on the second line. A file
                        // with fewer than two lines yields 0.
                        reader.ReadLine(); // discard first line
                        string line = reader.ReadLine();
                        if (line != null)
                        {
                            // A non-numeric or negative line throws and is caught below, so it
                            // also yields 0 rather than failing construction.
                            result = uint.Parse(line);
                        }
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '" + nmapFilename + "' failed with '" + e.Message + "'");
                }
            }

            return result;
        }

        /// <summary>
        ///     Assigner CMD object for Internal051CardFirmwareVersionData.
        /// </summary>
        private class VersionDataFunction : AssignerFunction
        {
            public VersionDataFunction(int card)
                : base("Internal051CardFirmwareVersionData", AssignerRegularity.Remote, 0, card, DisplayAs.String, null, InputValidity.E_NOLIMIT, OutputValidity.AnyValue, DisplayUnits.NoUnits, LedColourType.NoLight, true)
            {
            }

            /// <summary>
            ///     Sends overlay data to Tempest displays.
            /// </summary>
            /// <param name="card">Display name of the card.</param>
            /// <param name="deviceVer">Current version of the card's firmware.</param>
            /// <param name="newData">Required version of firmware.</param>
            /// <param name="msg1">Status message to display.</param>
            /// <param name="icon">True to offer the update.</param>
            internal void SendVersion(string card, uint deviceVer, uint newData, string msg1, bool icon)
            {
                string requiredStr = newData.ToString(CultureInfo.InvariantCulture);

                // A required version of 0 is shown as blank instead of "0".
                if (newData == 0)
                {
                    requiredStr = "";
                }
                VersionListValueEventArgs args;
                string currentStr = deviceVer.ToString(CultureInfo.InvariantCulture);

                // For a version of 0 the args hold no rows, which clears the display for this
                // card.
                if (deviceVer > 0)
                {
                    args = new VersionListValueEventArgs(new[]
                    {
                        new VersionData(card, currentStr, requiredStr, msg1, icon, "Update", 0, 0, 0)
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
        ///     Assigner CMD object for Internal051CardFirmwareUpdate.
        /// </summary>
        private class UpdateFunction : AssignerFunction
        {
            private readonly int card;
            private readonly EditorSettings updater;
            private readonly DspConnections engine;

            /// <summary>
            ///     Constructor
            /// </summary>
            /// <param name="card">Which card - 0 or 1.</param>
            /// <param name="updater">Where to get required version.</param>
            /// <param name="engine">Audio Engine.</param>
            public UpdateFunction(int card, EditorSettings updater, DspConnections engine)
                : base("Internal051CardFirmwareUpdate", AssignerRegularity.Remote, 0, card, DisplayAs.Event, null, InputValidity.E_2, OutputValidity.AnyValue, DisplayUnits.NoUnits, LedColourType.NoLight, true)
            {
                this.updater = updater;
                this.card = card;
                this.engine = engine;
            }

            /// <summary>
            ///     Executed when the user requests a firmware update.
            /// </summary>
            /// <param name="e">Event args, ignored.</param>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, string.Format("User requested internal 051 card {0} firmware update.", card));

                // If not busy, run the firmware update in its own thread.
                if (Interlocked.CompareExchange(ref ActionSite.captionID, 1, 0) == 0)
                {
                    // A background thread lets the process exit without waiting for a programming
                    // run that is still in progress.
                    Thread updateThread = new Thread(RunUpdate) {IsBackground = true, Name = string.Format("Internal 051 Card {0} Firmware Update", card)};
                    updateThread.Start();
                    ThreadManager.Add(updateThread);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            ///     Worker that sets up the USB Blaster, tells it to do its work, returns the result to the GUI.  Executed in a new  thread.
            /// </summary>
            /// <param name="user">Required by ParameterizedThreadStart, not actually used.</param>
            private void RunUpdate(object user)
            {
                try
                {
                    // Registration on this thread runs inside the try, so a failure here still
                    // releases the busy flag.
                    ThreadManager.Add((string) null);

                    SendProgress(true, string.Format("Starting firmware update of internal 051 card {0}", card + 1), 0);

                    // The flags select which card to prepare (card 0 → true,false). The finally
                    // block resets both to false.
                    DeviceDictionary.SaveReference(engine.ActiveConnection, card == 0, card == 1);

                    // Wait a while for Audio Engine.
                    Thread.Sleep(4000);

                    // Throws CableException when no cable is available, which gives the "cable not
                    // found" message.
                    string cable = DetermineCableName();

                    // Used only for the log; an update is allowed even when the version is 0 or
                    // already matches.
                    uint firmVer = updater.PublishPartition(card);

                    trace.TraceEvent(TraceEventType.Information, 0, string.Format("Writing new internal 051 card firmware to card={0}: current version={1}, required version={2}", card, firmVer, updater.RemoveTeltanex));

                    // Progress values are fixed steps of 0, 50 and 100, not measured progress. A
                    // failure reports 0 and closes the popup (show false).
                    SendProgress(true, string.Format("Updating firmware of internal 051 card {0}", card + 1), 50);

                    if (DeviceDictionary.DisconnectEditor(cable, Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFile)))
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, string.Format("Update of internal 051 card {0} firmware finished.", card));
                        SendProgress(false, string.Format("Firmware update of internal 051 card {0} finished", card + 1), 100);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed.", card));
                        SendProgress(false, string.Format("Firmware update of internal 051 card {0} failed - programming error", card + 1), 0);
                    }
                }
                catch (CableException cex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", card, cex.Message));
                    SendProgress(false, string.Format("Firmware update of internal 051 card {0} failed - cable not found", card + 1), 0);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", card, ex.Message));
                    SendProgress(false, string.Format("Firmware update of internal 051 card {0} failed", card + 1), 0);
                }
                finally
                {
                    // Runs on every outcome so the card selection is never left set after success,
                    // failure or an exception.
                    DeviceDictionary.SaveReference(engine.ActiveConnection, false, false);
                    // Returns the shared flag from 1 to 0, so the next request can start.
                    Interlocked.Decrement(ref ActionSite.captionID);
                }
            }

            private void SendProgress(bool show, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }

            /// <summary>
            ///     Gets the Cable.
            /// </summary>
            /// <returns>Cable</returns>
            private static string DetermineCableName()
            {
                // Get the list of loaded cables and the devices for each.
                Dictionary<string, List<string>> cables;

                // A false return means the cable list could not be read; it is reported as a cable
                // failure.
                if (!DeviceDictionary.SortStore(out cables))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }
                // This pause comes after the cable list has already been read, so it does not
                // change the list returned.
                Thread.Sleep(5000);
                trace.TraceEvent(TraceEventType.Verbose, 0, $"DetermineCableName Read {cables.Count} devices:");
                foreach (KeyValuePair<string, List<string>> cableInfo in cables)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, $" Cable {cableInfo.Key} has {cableInfo.Value.Count} devices:");
                    foreach (string deviceInfo in cableInfo.Value)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "  Device: " + deviceInfo);
                    }
                }

                // Use the last cable that has no devices.
                List<KeyValuePair<string, List<string>>> cableList = cables.Where(entry => entry.Value.Count == 0).ToList();
                if (cableList.Count > 0)
                {
                    return cableList.Last().Key;
                }
                throw new CableException("Found 0 cables with no devices.");
            }
        }
    }
}
