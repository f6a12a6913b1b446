/*
 * Shows the firmware version of each of six D124 cards behind one audio controller connection, and
 * offers a shared control that copies the D124 firmware file to a removable drive. The constructor
 * reads the required version from the Firmware124 version file, creates one NodeDictionary display
 * per card, creates the CommandSite once for all instances, and then registers
 * ReceiveFirmwareVersionDetails with the connection. Each received packet supplies six versions in
 * card order. Each version becomes a row, an empty list or a missing-file error on that card's
 * display.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#pragma warning disable 1692
#pragma warning disable 1591
#pragma warning disable 649

namespace AudioEngine
{
    /// <summary>
    ///     This class is a front-end onto the D124Card. Currently it just handles firmware updates and share-board firmware
    ///     version information.
    /// </summary>
    /// <remarks>
    ///     The <see cref="PageLoader" /> requires a <see cref="Connection" /> object in its constructor in order to
    ///     subscribe to
    ///     the <see cref="Connection.FreeAssistant" /> event to deliver the firmware version information from the shareboard
    ///     (peripheral processors) on the D124 card.
    /// </remarks>
    internal class PageLoader
    {
        #region SubClass 1

        /// <summary>
        /// Version display for one card. Its name starts with the connection's redundancy rank, so
        /// the displays of different PageLoader instances get different names.
        /// </summary>
        private class NodeDictionary : AssignerFunction
        {
            private readonly PageLoader _Parent;

            /// <summary>
            /// The card index is passed as the function index, under the lowest regular of the MAX
            /// regularity.
            /// </summary>
            public NodeDictionary(string name, int cardIndex, PageLoader parent)
                : base(
                    name + "DspD124CardVersionData",
                    AssignerRegularity.MAX,
                    AssignerRegularityHelper.Min(AssignerRegularity.MAX),
                    cardIndex,
                    DisplayAs.EXTERNAL_051_CARD_FIRMWARE_VER,
                    null,
                    InputValidity.INPUT_INVALID,
                    OutputValidity.OUTPUT_VALID,
                    DisplayUnits.NO_DISPLAY_UNIT,
                    LedColourType.LED_COLOUR_CONFIGURABLE,
                    true)
            {
                _Parent = parent;
            }

            public void IncreaseCommandAndClearServer()
            {
                // card (or share-board) has no data for this index (card index or share-board instance)
                // return an empty version list
                SendToDisplays(new VersionListValueEventArgs());
            }

            /// <summary>
            /// The label is the connection's display name, "D124 Card" and Index plus one, so an
            /// Index of 0 shows as 1. Unlike the 051 display, this always sends one row, even for a
            /// version of "0".
            /// </summary>
            public void RebuildDatabaseAndClearServer(string version, string requiredVersion, string status,
                                                    bool updateRequired)
            {
                var vle = new VersionListValueEventArgs(new[]
                                                        {
                                                            new VersionData(
                                                                string.Format("{0} {1} {2}", _Parent._LabelBaseString,
                                                                               "D124 Card", Index + 1), version,
                                                                requiredVersion,
                                                                status,
                                                                updateRequired, 0, 0, 0)
                                                        });
                SendToDisplays(vle);
            }

            protected override void Input(ValueEventArgs e)
            {
                // no-op, as none of the publicly visible surface control widgets is modifiable
            }
        }

        #endregion

        #region SubClass 2

        /// <summary>
        /// Export control. Only one exists, held in a static field, and it uses index 0.
        /// </summary>
        private class CommandSite : AssignerFunction
        {
            /// <summary>
            /// A relative path under the export root, with a backslash separator that Path.Combine
            /// keeps as written.
            /// </summary>
            private const string cExportDir = "Firmware\\D124";

            public CommandSite()
                : base(
                    "D124CardFirmwareUpdate",
                    AssignerRegularity.MAX,
                    AssignerRegularityHelper.Min(AssignerRegularity.MAX),
                    0,
                    DisplayAs.EXTERNAL_051_CARD_FIRMWARE_UPDATE,
                    null,
                    InputValidity.INPUT_VALID,
                    OutputValidity.OUTPUT_VALID,
                    DisplayUnits.NO_DISPLAY_UNIT,
                    LedColourType.LED_COLOUR_CONFIGURABLE,
                    true)
            {
            }

            /// <summary>
            /// The steps run in order. It shows the popup, picks the first removable drive from
            /// GetDrives, builds drive, ProductExportRootDirName and Firmware\D124 into a path,
            /// creates that directory if needed, then replaces any existing file and copies the
            /// firmware. Progress is only ever 0 or 100, and each end state hides the popup with a
            /// message.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                _Log.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

                // If the user requested to export the firmware,
                // then search for a removable drive to export to.
                RebuildConditionAndClearServer(true, "Beginning D124 firmware export", 0);

                // FirstOrDefault gives null when no drive is removable, which leads to the
                // no-drive message.
                DriveInfo drive = DriveInfo.GetDrives()
                                           .FirstOrDefault(
                                               d => d.DriveType == DriveType.Removable);

                if (drive == null)
                {
                    RebuildConditionAndClearServer(false, "Could not find a removable drive to export to", 0);
                }
                else
                {
                    try
                    {
                        // If we found a removable drive then create the export directory
                        // and copy the firmware file accross.
                        string exportPath = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName,
                                                          cExportDir);

                        if (!Directory.Exists(exportPath))
                        {
                            // CreateDirectory also creates any missing parent directories along
                            // the path.
                            Directory.CreateDirectory(exportPath);
                        }

                        string source = Path.Combine(ProcessUtil.ExecutableDirectory, cFirmwareBaseName,
                                                      cFirmwareFile1Name);
                        string target = Path.Combine(exportPath, cFirmwareFile1Name);

                        if (File.Exists(target))
                        {
                            // File.Copy without overwrite throws when the target exists, so an
                            // earlier export is deleted first.
                            File.Delete(target);
                        }

                        // The source is the Firmware124 .pof file under the executable directory.
                        // If it is missing, the copy throws and the failed message is shown.
                        File.Copy(source, target);

                        RebuildConditionAndClearServer(false, "Firmware export finished", 100);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the path, directory or file steps ends here. The
                        // popup is hidden, and the full exception is logged.
                        RebuildConditionAndClearServer(false, "Firmware export failed", 0);

                        _Log.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                    }
                }
            }

            private void RebuildConditionAndClearServer(bool isPopupVisible, string message, int progressPercentage)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(isPopupVisible, message, progressPercentage));
            }
        }

        #endregion

        private const string cFirmwareBaseName = "Firmware124";
        private const string cFirmwareVersionFileName = "Firmware124_version.txt";
        private const string cFirmwareFile1Name = "Firmware124.pof";
        /// <summary>
        /// The number of cards per connection. It sizes the display array and sets how many values
        /// the handler reads from each packet.
        /// </summary>
        private const int cCardsCount = 6;
        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        #region Instance data

        /// <summary>
        /// Static, so every PageLoader shares the one export control that the first constructor
        /// creates.
        /// </summary>
        private static CommandSite _CommandSite;
        private readonly NodeDictionary[] _DspVersionDataDisplays = new NodeDictionary[cCardsCount];
        /// <summary>
        /// Read once per instance. 0 means the version file could not be read, and every card then
        /// shows the missing-file error.
        /// </summary>
        private readonly uint _RequiredVersion;
        /// <summary>
        /// The connection's display name, captured once and used at the start of every card label.
        /// </summary>
        private readonly string _LabelBaseString;

        #endregion

        #region Construction

        public PageLoader(Connection audioControllerMessageGenerator)
        {
            // Read before the packet handler is registered, because the handler compares against
            // it.
            _RequiredVersion = GetFirmwareFile();

            _LabelBaseString = audioControllerMessageGenerator.DisplayName;

            // Intialise the firmware version displays bcoz;
            // The processing blocks need to be ready to receive the updated firmware version info.
            // (The peripheral processors still may not have responded.)
            foreach (int cardIndex in Enumerable.Range(0, cCardsCount))
            {
                // Displays exist before the handler is registered, so a packet arriving at once
                // has a display for each card.
                _DspVersionDataDisplays[cardIndex] =
                    new NodeDictionary(
                        audioControllerMessageGenerator.DspRedundancyRank.ToString(),
                        cardIndex,
                        this);
            }

            // Only the first PageLoader creates the export control. Later instances reuse it.
            if (_CommandSite == null)
            {
                // New up the singleton controls..
                _CommandSite = new CommandSite();
            }

            // Tell the audio controller that we want to know of firmware version updates...
            audioControllerMessageGenerator.FreeAssistant(63,
                                                                  ReceiveFirmwareVersionDetails);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// ListDisk is called once per card, so the n-th value goes to card n. A required version
        /// of 0 takes precedence and shows the card's version, even 0, with the missing-file error.
        /// Otherwise a card version of 0 sends an empty list, and any other value is compared with
        /// the required one. For example, with required 7, card 5 gives the update text and true,
        /// and card 7 gives "Up to date".
        /// </summary>
        private void ReceiveFirmwareVersionDetails(TemplateEditor packetProcessor)
        {
            // here we are receiving firmware version data
            // from the back-end
            // for each processing block and display
            // this is for all instances of the node logic

            foreach (int cardIndex in Enumerable.Range(0, cCardsCount))
            {
                uint cardVersion = packetProcessor.ListDisk();

                if (_RequiredVersion == 0)
                {
                    _DspVersionDataDisplays[cardIndex]
                        .RebuildDatabaseAndClearServer(cardVersion.ToString(), "", "Error: Missing update file", false);
                }
                else if (cardVersion == 0)
                {
                    _DspVersionDataDisplays[cardIndex].IncreaseCommandAndClearServer();
                }
                else
                {
                    bool requiresUpdate = (cardVersion != _RequiredVersion);
                    string status = requiresUpdate
                                     ? "Update required (refer to install notes)"
                                     : "Up to date";

                    _DspVersionDataDisplays[cardIndex]
                        .RebuildDatabaseAndClearServer(
                            cardVersion.ToString(),
                            _RequiredVersion.ToString(),
                            status,
                            requiresUpdate);
                }
            }
        }

        /// <summary>
        /// Returns the number on the second line of the Firmware124 version file. It returns 0 when
        /// update files are not accessible, when the file has fewer than two lines, or when reading
        /// or parsing throws, and in that last case the error is logged.
        /// </summary>
        private static uint GetFirmwareFile()
        {
            uint result = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                string firmwareVersionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, cFirmwareBaseName,
                                                               cFirmwareVersionFileName);

                try
                {
                    using (
                        StreamReader reader = new StreamReader(firmwareVersionFilePath))
                    {
                        reader.ReadLine();
                        string versionString = reader.ReadLine();
                        if (versionString != null)
                        {
                            result = uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
                                    firmwareVersionFilePath, ex.Message);
                    result = 0;
                }
            }

            return result;
        }

        #endregion
    }
}
