/*
 * Manages the firmware of the two internal 051 cards, indexed 0 and 1 in every array here. The
 * required version is read once from the version file beside the executable. Firmware version
 * messages from the active DSP connection set each card's current version, which SetCurrentVersion
 * turns into a status entry on that card's version-list function. Each card's update button starts
 * a background thread that selects the card, finds a free USB Blaster cable and programs
 * Firmware051.cdf through it. A shared flag in AddinSerializer lets only one update run at a time
 * across both cards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System.Globalization;
using System.IO;


namespace AudioEngine
{
    internal class MenuItemToken
    {
        private const string FirmwareDir = "Firmware051";
        private const string FirmwareFile = "Firmware051.cdf";
        private const string VersionFile = "Firmware051_version.txt";

        private readonly DspConnections connections;
        /// <summary>
        /// Indexes 0 and 1 map to card 0 and card 1; passing any other index to ReplacePage or
        /// SetCurrentVersion throws IndexOutOfRangeException.
        /// </summary>
        private readonly UpdateFunction[] updateFunctions = new UpdateFunction[2];
        private readonly uint requiredVersion;
        private readonly uint[] currentVersions = new uint[2];
        private readonly VersionDataFunction[] versionData = new VersionDataFunction[2];

        /// <summary>
        /// The version-data functions and the required version are set up before the message
        /// handler is registered, because the handler calls SetCurrentVersion, which uses both.
        /// </summary>
        public MenuItemToken(DspConnections dspConnections)
        {
            connections = dspConnections;

            versionData[0] = new VersionDataFunction(0);
            versionData[1] = new VersionDataFunction(1);

            updateFunctions[0] = new UpdateFunction(0, this, connections);
            updateFunctions[1] = new UpdateFunction(1, this, connections);

            requiredVersion =
                ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDir, VersionFile));

            connections.ShowBitmap(67, OnFirmwareVersion);
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Internal051CardFirmwareUpdater",
            SourceLevels.Information);
        /// <summary>
        /// Sets both cards to version 0, which the version data shows as an empty list.
        /// </summary>
        public void DeployCommand()
        {
            SetCurrentVersion(0, 0);
            SetCurrentVersion(1, 0);
        }

        public uint ReplacePage(int card)
        {
            return currentVersions[card];
        }

        public uint UpdateStub
        {
            get { return requiredVersion; }
        }

        /// <summary>
        /// The checks run in order, so an unknown current version wins over a missing update file,
        /// and only a mismatch with a readable file enables the action. Example: current 5 and
        /// required 7 gives the press-and-hold text with canAct true; current 7 and required 7
        /// gives "Up to date" with canAct false.
        /// </summary>
        private void SetCurrentVersion(int card, uint version)
        {
            currentVersions[card] = version;
            // Displayed card numbers are 1-based, so card 0 is shown as "Internal 051 Card 1".
            string text = string.Format("Internal 051 Card {0}", card + 1);

            if (currentVersions[card] == 0)
            {
                // We failed to read the contents.
                versionData[card].SendVersionData("", currentVersions[card], requiredVersion, "Error: No current version", false);
            }
            else if (requiredVersion == 0)
            {
                // We failed to open/read the update file.
                versionData[card].SendVersionData(text, currentVersions[card], requiredVersion, "Error: Missing update file", false);
            }
            else if (currentVersions[card] == requiredVersion)
            {
                versionData[card].SendVersionData(text, currentVersions[card], requiredVersion, "Up to date", false);
            }
            else
            {
                versionData[card].SendVersionData(text, currentVersions[card], requiredVersion,"Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Messages from any other connection are dropped. SaveStub is called once per card, with
        /// the first result going to card 0 and the second to card 1.
        /// </summary>
        private void OnFirmwareVersion(ConnectionConverter message)
        {
            if (connections.MessageSourceIsActiveConnection(message.CloseBookmark))
            {
                SetCurrentVersion(0, message.SaveStub());
                SetCurrentVersion(1, message.SaveStub());
            }
        }


        /// <summary>
        /// Reads only when AccessUpdateFiles is set; otherwise it returns 0 without touching the
        /// file. The first line is skipped and the second is parsed as an unsigned integer, so a
        /// file whose second line is "42" yields 42. A file with one line yields 0. An unreadable
        /// file or an unparsable line is logged and also yields 0, which SetCurrentVersion reports
        /// as a missing update file.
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
                        reader.ReadLine();
                        string curVersion = reader.ReadLine();
                        if (curVersion != null)
                        {
                            version = uint.Parse(curVersion);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                                          "ReadRequiredVersion: file '" + path + "' failed with '" + ex.Message +
                                          "'");
                }
            }

            return version;
        }

        /// <summary>
        /// Version-list display for one card, built with that card's index; it only sends data and
        /// ignores input.
        /// </summary>
        private class VersionDataFunction : AssignerFunction
        {

            public VersionDataFunction(int card) :
                base("Internal051CardFirmwareVersionData", AssignerRegularity.Internal, 0,
                      card, DisplayAs.VersionList, null, InputValidity.None,
                      OutputValidity.Always, DisplayUnits.None, LedColourType.None)
            {
            }

            /// <summary>
            /// Same formatting as the external card's version data, except that the action is
            /// labelled "Update": required 0 shows blank and current 0 sends an empty list.
            /// </summary>
            internal void SendVersionData(string name, uint current, uint required, string status, bool canAct)
            {
                // Format versions.
                string requiredVersion = required.ToString(CultureInfo.InvariantCulture);
                if (required == 0)
                {
                    requiredVersion = "";
                }

                VersionListValueEventArgs data;
                string currentVersion = current.ToString(CultureInfo.InvariantCulture);
                if (current > 0)
                {
                    data = new VersionListValueEventArgs(
                        new[]
                        {
                            new VersionData(name, currentVersion, requiredVersion, status, canAct,
                                             "Update")
                        });
                }
                else
                {
                    data = new VersionListValueEventArgs();
                }

                SendToDisplays(data);
            }

            protected override void Input(ValueEventArgs e)
            {
                //unused function
            }
        }

        private class UpdateFunction : AssignerFunction
        {
            private readonly MenuItemToken updater;
            private readonly int card;
            private readonly DspConnections connections;

            public UpdateFunction(int cardIndex, MenuItemToken owner, DspConnections dspConnections) :
                base("Internal051CardFirmwareUpdate", AssignerRegularity.Internal, 0,
                      cardIndex, DisplayAs.Button, null, InputValidity.NonNull,
                      OutputValidity.Always, DisplayUnits.None, LedColourType.None)
            {
                updater = owner;
                card = cardIndex;
                connections = dspConnections;
            }

            /// <summary>
            /// CompareExchange sets the shared flag from 0 to 1 only if no update holds it. The
            /// losing request is logged and dropped, so a second press on either card during an
            /// update does nothing. The thread runs in the background so it does not keep the
            /// process alive, and it clears the flag when it ends.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                                      string.Format("User requested internal 051 card {0} firmware update.",
                                                     card));
               
                if (Interlocked.CompareExchange(ref AddinSerializer.nameToken, 1, 0) == 0)
                {
                    // RunUpdate matches the parameterized thread start, and Start without an
                    // argument passes it null.
                    var updateThread = new Thread(RunUpdate)
                    {
                        IsBackground = true,
                        Name = string.Format("Internal 051 Card {0} Firmware Update", card)
                    };
                    updateThread.Start();
                    ThreadManager.Add(updateThread);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning,
                                          0,
                                          "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// Progress runs 0, 50 and 100 percent, and every failure path hides the popup with a
            /// message at 0. The finally block always deselects both cards and releases the update
            /// flag, so an exception at any step still lets a later update start.
            /// </summary>
            private void RunUpdate(object state)
            {
                try
                {
                    ThreadManager.Add((string)null);

                    SendProgress(true,
                                   string.Format("Starting firmware update of internal 051 card {0}", card + 1),
                                   0);

                   
                    // The two flags select only the card being updated; the same call with both
                    // flags false undoes this in the finally block.
                    ProjectProvider.QuoteActivity(connections.ActiveConnection, card == 0,
                                                                         card == 1);

                    // Fixed four-second pause after selecting the card, before the cable list is
                    // read.
                    Thread.Sleep(4000);


                    string cableAddress = DetermineCableName();


                    // Read only for the log entry below; the update runs whatever the current
                    // version is.
                    uint version = updater.ReplacePage(card);

                    Log.TraceEvent(TraceEventType.Information,
                                            0,
                                            string.Format(
                                                "Writing new internal 051 card firmware to card={0}: current version={1}, required version={2}",
                                                card, version, updater.UpdateStub));
                    SendProgress(true,
                                   string.Format("Updating firmware of internal 051 card {0}", card + 1),
                                   50);

                    // A false result from programming is reported as a programming error rather
                    // than thrown.
                    if (ProjectProvider.SortVector(cableAddress,
                        Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDir, FirmwareFile)))
                    {
                        Log.TraceEvent(TraceEventType.Information, 0,
                                              string.Format("Update of internal 051 card {0} firmware finished.",
                                                             card));
                        SendProgress(false,
                                       string.Format("Firmware update of internal 051 card {0} finished",
                                                      card + 1), 100);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0,
                                              string.Format("Update of internal 051 card {0} firmware failed.",
                                                             card));
                        SendProgress(false,
                                       string.Format(
                                           "Firmware update of internal 051 card {0} failed - programming error",
                                           card + 1), 0);
                    }

                   
                }
                catch (CableException ex)
                {
                    // CableException is caught before the general handler so a failed cable lookup
                    // gets its own "cable not found" message.
                    Log.TraceEvent(TraceEventType.Error, 0,
                                          string.Format("Update of internal 051 card {0} firmware failed with: {1}",
                                                         card, ex.Message));
                    SendProgress(false,
                                   string.Format("Firmware update of internal 051 card {0} failed - cable not found",
                                                  card + 1), 0);
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                                          string.Format("Update of internal 051 card {0} firmware failed with: {1}",
                                                         card, ex.Message));
                    SendProgress(false,
                                   string.Format("Firmware update of internal 051 card {0} failed",
                                                  card + 1), 0);
                }
                finally
                {
                    ProjectProvider.QuoteActivity(connections.ActiveConnection, false, false);
                    // Decrement returns the flag from 1 to 0. Only the thread that won the
                    // CompareExchange reaches here, so the flag never goes below 0.
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                }
            }

            private void SendProgress(bool show, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }

            /// <summary>
            /// Reads the map of cables to their attached devices, logs it, and returns the name of
            /// a cable with no devices. Example: for cable A with one device and cables B and C
            /// with none, C is returned, as the last free cable in the dictionary's enumeration
            /// order. A read failure, or no free cable, throws CableException.
            /// </summary>
            private static string DetermineCableName()
            {
               
                Dictionary<string, List<string>> allCables;

                bool success = ProjectProvider.CleanAspect(out allCables);

                if (!success)
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                // Fixed five-second pause after the cable list is read and before it is logged and
                // searched.
                Thread.Sleep(5000);

                Log.TraceEvent(TraceEventType.Verbose, 0,
                                      string.Format("DetermineCableName Read {0} devices:",
                                                     allCables.Count));


                foreach (KeyValuePair<string, List<string>> cableAndDevices in allCables)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0,
                                          string.Format(" Cable {0} has {1} devices:",
                                                         cableAndDevices.Key, cableAndDevices.Value.Count));

                    foreach (string deviceName in cableAndDevices.Value)

                    {
                        Log.TraceEvent(TraceEventType.Verbose, 0,
                                              "  Device: " + deviceName);
                    }
                }


                List<KeyValuePair<string, List<string>>> unused = allCables.Where(cable => cable.Value.Count == 0).ToList();
                
                if (unused.Count > 0)
                {
                    return unused.Last().Key;
                }

                throw new CableException("Found 0 cables with no devices.");
            }
        }
    }
}
