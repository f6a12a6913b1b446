/*
 * Tracks the firmware versions of two internal 051 cards, shows each card's status on the displays
 * and programs a card on request. The constructor reads the required version from a file beside
 * the executable and subscribes to group 67 messages. Each message from the active connection
 * stores a current version per card and pushes a status row through that card's
 * VersionDataAssigner. Input on a card's FirmwareUpdateAssigner claims the shared
 * SymbolEditor.lockCache flag and starts a background thread. That thread switches the card into
 * jtag mode, finds a free cable, writes the firmware file, reports progress, and finally releases
 * the flag.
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
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;


namespace AudioEngine
{
    /// <summary>
    /// Each of the three per-card arrays has two slots, so every card argument must be 0 or 1.
    /// </summary>
    internal class ClientAttribute
    {
        // Version file names
        const string FirmwareFolder = "Firmware051";
        const string FirmwareFile = "Firmware051.cdf";
        const string VersionFile = "Firmware051_version.txt";

        readonly DspConnections dspConnections;
        /// <summary>
        /// Last version stored for each card; 0 means no version is known, which the displays show
        /// as an empty list.
        /// </summary>
        readonly uint[] currentVersions = new uint[2];
        readonly VersionDataAssigner[] versionAssigners = new VersionDataAssigner[2];
        readonly FirmwareUpdateAssigner[] updateAssigners = new FirmwareUpdateAssigner[2];
        /// <summary>
        /// Set once in the constructor; it stays 0 when updates are not accessible or the version
        /// file cannot be read.
        /// </summary>
        readonly uint requiredVersion;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);

        public ClientAttribute(DspConnections connections)
        {
            dspConnections = connections;

            versionAssigners[0] = new VersionDataAssigner(0);
            versionAssigners[1] = new VersionDataAssigner(1);

            updateAssigners[0] = new FirmwareUpdateAssigner(0, this, dspConnections);
            updateAssigners[1] = new FirmwareUpdateAssigner(1, this, dspConnections);

            // ReadRequiredVersion catches its own errors, so a missing file gives 0, which
            // UpdateVersion reports as "Missing update file".
            requiredVersion = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFile));

            // Registered only after the assigners and requiredVersion are set, so the handler
            // finds them ready.
            dspConnections.CheckGroup(67, OnVersionMessage);
        }

        /// <summary>
        /// Sets both cards back to version 0, which sends each display the "No current version"
        /// status with an empty version list.
        /// </summary>
        public void EditTextFile()
        {
            UpdateVersion(0, 0);
            UpdateVersion(1, 0);
        }

        /// <summary>
        /// Returns the stored version for the card; an index other than 0 or 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public uint DetachDirectory(int card)
        {
            return currentVersions[card];
        }

        public uint SaveAssembly
        {
            get { return requiredVersion; }
        }

        /// <summary>
        /// Stores the version, then picks a status in a fixed order: no current version, no
        /// required version, equal versions, different versions. Only the last case enables the
        /// update button. For example, current 5 and required 7 sends the press-and-hold message
        /// with updateEnabled true.
        /// </summary>
        private void UpdateVersion(int card, uint version)
        {
            currentVersions[card] = version;

            string cardName = string.Format("Internal 051 Card {0}", card + 1);

            if (currentVersions[card] == 0)
            {
                // The empty name does not matter here, because SendVersion sends an empty list
                // when the current version is 0.
                versionAssigners[card].SendVersion("", currentVersions[card], requiredVersion, "Error: No current version", false);
            }
            else
            {
                if (requiredVersion == 0)
                {
                    versionAssigners[card].SendVersion(cardName, currentVersions[card], requiredVersion, "Error: Missing update file", false);
                }
                else
                {
                    if (currentVersions[card] == requiredVersion)
                    {
                        versionAssigners[card].SendVersion(cardName, currentVersions[card], requiredVersion, "Up to date", false);
                    }
                    else
                    {
                        versionAssigners[card].SendVersion(cardName, currentVersions[card], requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                    }
                }
            }
        }

        private void OnVersionMessage(TemplateSet message)
        {
            // Messages from any other connection are ignored, so the stored versions come only
            // from the active connection.
            if (dspConnections.MessageSourceIsActiveConnection(message.OpenAction))
            {
                UpdateVersion(0, message.TestToolbox());
                UpdateVersion(1, message.TestToolbox());
            }
        }

        /// <summary>
        /// Expects the version as a decimal number on the second line. For example, the lines
        /// "some/path" and "42" give 42. A file with one line gives 0, and a parse or IO exception
        /// is logged and also gives 0.
        /// </summary>
        private static uint ReadRequiredVersion(string path)
        {
            uint result = 0;
            // When update files are not accessible, the file is never opened and 0 is returned.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        // ignore source file path
                        sr.ReadLine();

                        string version = sr.ReadLine();
                        if (version != null)
                        {
                            result = uint.Parse(version);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '" + path + "' failed with '" + ex.Message + "'");
                }
            }

            return result;
        }

        // version data assigner
        private class VersionDataAssigner : AssignerFunction
        {
            public VersionDataAssigner(int card)
                : base("Internal051CardFirmwareVersionData", AssignerRegularity.Final, 0, card, DisplayAs.Numeric, null, InputValidity.Ignore, OutputValidity.Normal, DisplayUnits.Any, LedColourType.None, true)
            {
            }

            /// <summary>
            /// Builds a one-row version list, or an empty list when currentVersion is 0. A required
            /// version of 0 is shown as an empty string instead of "0".
            /// </summary>
            internal void SendVersion(string name, uint currentVersion, uint requiredVersion, string status, bool updateEnabled)
            {
                string ls = requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (requiredVersion == 0)
                {
                    ls = "";
                }

                VersionListValueEventArgs list;
                string cs = currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (currentVersion > 0)
                {
                    list = new VersionListValueEventArgs(new[] {new VersionData(name, cs, ls, status, updateEnabled, "Update")});

                }
                else
                {
                    list = new VersionListValueEventArgs();
                }

                SendToDisplays(list);
            }

            /// <summary>
            /// Left empty: this function only sends values to the displays and ignores any input.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        // firmware update assigner
        private class FirmwareUpdateAssigner : AssignerFunction
        {
            /// <summary>
            /// Used only to read the current and required versions for logging.
            /// </summary>
            private readonly ClientAttribute owner;
            private readonly int card;
            private readonly DspConnections connections;

            public FirmwareUpdateAssigner(int card, ClientAttribute owner, DspConnections connections)
                : base("Internal051CardFirmwareUpdate", AssignerRegularity.Final, 0, card, DisplayAs.Momentary, null, InputValidity.Sink, OutputValidity.Normal, DisplayUnits.Any, LedColourType.None, true)
            {
                this.owner = owner;
                this.card = card;
                this.connections = connections;
            }

            /// <summary>
            /// The first request atomically changes SymbolEditor.lockCache from 0 to 1 and starts
            /// the thread. Any request made while the flag is 1, from either card or from other
            /// code using the flag, is logged and dropped. RunUpdate's finally block clears the
            /// flag.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, string.Format("User requested internal 051 card {0} firmware update.", card));

                // Return immediately if either process is already running.
                if (Interlocked.CompareExchange(ref SymbolEditor.lockCache, 1, 0) == 0)
                {
                    // A background thread does not keep the process alive on exit.
                    Thread thread = new Thread(RunUpdate)
                    {
                        IsBackground = true,
                        Name = string.Format("Internal 051 Card {0} Firmware Update", card)
                    };

                    thread.Start();
                    ThreadManager.Add(thread);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }


            /// <summary>
            /// Progress is reported as 0, 50 and then 100 percent on success, or 0 on any failure.
            /// Every path ends in the finally block, which switches both cards out of jtag mode and
            /// releases the lock.
            /// </summary>
            private void RunUpdate(object state)
            {
                try
                {
                    ThreadManager.Add((string)null);

                    SendProgress(true, string.Format("Starting firmware update of internal 051 card {0}", card + 1), 0);

                    // Put the card(s) into jtag mode
                    StreamContext.OpenCondition(connections.ActiveConnection, card == 0, card == 1);
                    // Fixed four-second wait after the mode switch, before the cables are queried.
                    Thread.Sleep(4000);

                    string file = DetermineCableName();

                    // read current version
                    uint currentVersion = owner.DetachDirectory(card);

                    trace.TraceEvent(TraceEventType.Information, 0,
                                     string.Format("Writing new internal 051 card firmware to card={0}: current version={1}, required version={2}",
                                                 card, currentVersion, owner.SaveAssembly));

                    // load the data
                    SendProgress(true, string.Format("Updating firmware of internal 051 card {0}", card + 1), 50);
                    // CopyBuilder reports success as a bool; false becomes the "programming error"
                    // message with 0 percent.
                    if (StreamContext.CopyBuilder(file, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, ClientAttribute.FirmwareFolder, FirmwareFile)))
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
                catch(UsbBlaster.CableException cx)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", this.card, cx.Message));
                    SendProgress(false, string.Format("Firmware update of internal 051 card {0} failed - cable not found", card + 1), 0);
                }
                catch(Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, string.Format("Update of internal 051 card {0} firmware failed with: {1}", this.card, ex.Message));
                    SendProgress(false, string.Format("Firmware update of internal 051 card {0} failed", card + 1), 0);
                }
                finally
                {
                    // Take the cards out of jtag mode
                    StreamContext.OpenCondition(connections.ActiveConnection, false, false);

                    // Decrements the flag from 1 back to 0, so a new update request can start.
                    Interlocked.Decrement(ref SymbolEditor.lockCache);
                }
            }

            private void SendProgress(bool show, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }


            /// <summary>
            /// Reads a map from cable name to attached devices, waits five seconds, logs the map
            /// and returns the last cable with no devices, in the dictionary's enumeration order.
            /// For example, {A:[dev], B:[], C:[]} returns C. It throws CableException if the map
            /// cannot be read or if every cable lists a device.
            /// </summary>
            private static string DetermineCableName()
            {
                Dictionary<string, List<string>> cables;
                if (StreamContext.AttachWindow(out cables) == false)
                {
                    throw new UsbBlaster.CableException("Could not read USB Blaster info.");
                }

                Thread.Sleep(5000);
                trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("DetermineCableName Read {0} devices:", cables.Count));
                foreach (var cablePair in cables)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(" Cable {0} has {1} devices:", cablePair.Key, cablePair.Value.Count));
                    foreach (var deviceName in cablePair.Value)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "  Device: " + deviceName);
                    }
                }

                List<KeyValuePair<string, List<string>>> cablesFound = cables.Where(cablePair => cablePair.Value.Count == 0).ToList();

                if (cablesFound.Count > 0)
                {
                    return cablesFound.Last().Key;
                }

                throw new UsbBlaster.CableException("Found 0 cables with no devices.");
            }
        }
    }
}
