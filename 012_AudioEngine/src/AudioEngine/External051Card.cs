/*
 * Tracks the firmware of the 051 cards reached through each port index, and feeds version rows and
 * update progress to the displays. SolutionEventArgs reads the required versions from the version
 * files into static properties, builds one WindowOptions per port, and subscribes OrderDialog to
 * the controller's timerMap event. OrderDialog routes each device-status message by its port index
 * to that port's WindowOptions. WindowOptions hands the status to its LOWER and UPPER
 * PluginDictionary, and each of those picks a firmware file, a required version and a reported
 * version for its half, then pushes a row through its IconCollection. One DomainTree per
 * PluginDictionary starts an update on user input and relays progress to a popup.
 */
using System;
using System.Diagnostics;
using System.IO;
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
#region Classes

    /// <summary>
    ///     There is a single instance of this class for each BLII and MADI card in each Blacklight device.
    ///     It manages the firmware updates for the card.
    /// </summary>
    internal class PluginDictionary
    {
        #region Fields

        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("External051Card");
        /// <summary>
        /// Version display for this half. Every status change of the card ends in a call on it.
        /// </summary>
        private readonly IconCollection _Display;
        private readonly int _BlacklightPortIndex;
        /// <summary>
        /// Set only by ResolvePartition for the SINGLE and TWIN types. DomainTree reads it when an
        /// update is requested, so it holds the last file chosen.
        /// </summary>
        private string _FullFilePath;
        /// <summary>
        /// Set by AllocateXmlFile from the version the device status reports for this half.
        /// </summary>
        private uint _CurrentVersion;
        /// <summary>
        /// Copied from the static SolutionEventArgs value whenever a SINGLE or TWIN type is seen.
        /// </summary>
        private uint _RequiredVersion;
        /// <summary>
        /// Which half this controller represents. Its int value, 1 or 2, is the index passed to
        /// both AssignerFunction bases and to the updater.
        /// </summary>
        private readonly WindowOptions.XmlFileList _CardIndex;

        #endregion

        #region Constructors

        public PluginDictionary(int blacklightPortIndex, WindowOptions.XmlFileList cardIndex)
        {
            // Both fields must be set before the two AssignerFunction objects are made, because
            // their base-constructor arguments read BlacklightPortIndex and CardIndex from this
            // object.
            _BlacklightPortIndex = blacklightPortIndex;
            _CardIndex = cardIndex;

            // The DomainTree is not kept in a field. It is handed this card so that its Input can
            // read the file path and versions from here at request time.
            new DomainTree(this);
            _Display = new IconCollection(this);
            // _Display must already exist here. The card starts with an empty version row until a
            // device status arrives.
            ShowActivator();
        }

        #endregion

        #region Public Properties

        public string FullFilePath
        {
            get { return _FullFilePath; }
            private set { _FullFilePath = value; }
        }

        public uint CurrentVersion
        {
            get { return _CurrentVersion; }
            private set { _CurrentVersion = value; }
        }

        public uint RequiredVersion
        {
            get { return _RequiredVersion; }
            private set { _RequiredVersion = value; }
        }

        public int BlacklightPortIndex
        {
            get { return _BlacklightPortIndex; }
        }

        public WindowOptions.XmlFileList CardIndex
        {
            get { return _CardIndex; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Chooses the status text by comparing versions. A required version of 0 wins over any
        /// comparison, equal versions are up to date, and any other difference, older or newer,
        /// asks for the manual update with updateRequired set. For example, current 3 and required
        /// 5 give the press-and-hold text and true.
        /// </summary>
        public void AllocateXmlFile(string name, uint currentVersion, uint requiredVersion)
        {
            // Stored even when the required version is 0, so a later update request sees the
            // latest reported version.
            CurrentVersion = currentVersion;
            // Special hack: if the client's firmware is not available then the host file has version 0.
            // Show the special error message in this case.
            if (requiredVersion == 0)
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion,
                    "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == requiredVersion)
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion,
                    "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// IconCollection sends an empty version list here because the current version it passes is
        /// 0. CurrentVersion, RequiredVersion and FullFilePath are left as they were.
        /// </summary>
        internal void ShowActivator()
        {
            _Display.AllocateActionAndClearServer();
        }

        /// <summary>
        /// Maps the device type reported for this port to what this half shows. NONE clears the
        /// row. SINGLE uses the Firmware051 file, and only the LOWER half shows a row, built from
        /// LowerVer. TWIN uses the Firmware051Twin file, and each half shows its own row from
        /// LowerVer or UpperVer. Any other value, including an absent type, is logged and clears
        /// the row.
        /// </summary>
        public void ResolvePartition(FileConverter blacklightDeviceStatus)
        {
            var blacklightDeviceType = blacklightDeviceStatus.ResolvePartition;
            switch (blacklightDeviceType)
            {
                case BlacklightDeviceType.NONE:
                    // no card installed
                    ShowActivator();
                    break;
                case BlacklightDeviceType.SINGLE:
                    // Set full file path to be the full path to the Firmware051 directory followed by the .cdf file name
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051",
                                                 "Firmware051.cdf");

                    // This static value was read when SolutionEventArgs was built. With no
                    // readable version file it is 0, and the row shows the missing-file error.
                    RequiredVersion = SolutionEventArgs.RequiredVersion051;

                    switch (_CardIndex)
                    {
                        case WindowOptions.XmlFileList.LOWER:
                            // For port index 2 the LOWER label ends in "Card 2". The TWIN case
                            // adds "a" or "b" after the number.
                            AllocateXmlFile(string.Format("BLII/MADI Concentrator 051 Card {0}", _BlacklightPortIndex),
                                       blacklightDeviceStatus.LowerVer, RequiredVersion);
                            break;
                        case WindowOptions.XmlFileList.UPPER:
                            // In the SINGLE case the UPPER controller shows no row.
                            ShowActivator();
                            break;
                    }
                    break;
                case BlacklightDeviceType.TWIN:
                    // Set full file path to be the full path to the Firmware051Twin directory followed by the .cdf file name
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin",
                                                 "Firmware051Twin.cdf");

                    RequiredVersion = SolutionEventArgs.RequiredVersion051Twin;

                    switch (_CardIndex)
                    {
                        case WindowOptions.XmlFileList.LOWER:
                            AllocateXmlFile(
                                string.Format("BLII/MADI Concentrator 051 Card {0}a", _BlacklightPortIndex),
                                blacklightDeviceStatus.LowerVer, RequiredVersion);
                            break;
                        case WindowOptions.XmlFileList.UPPER:
                            AllocateXmlFile(
                                string.Format("BLII/MADI Concentrator 051 Card {0}b", _BlacklightPortIndex),
                                blacklightDeviceStatus.UpperVer, RequiredVersion);
                            break;
                    }
                    break;
                // Reached for every device type this method has no case for, so the half shows no
                // row for it.
                default:
                    _Log.TraceEvent(TraceEventType.Information, 0,
                        string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}",
                            blacklightDeviceStatus.ResolvePartition));
                    ShowActivator();
                    break;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the two half controllers, LOWER then UPPER, for one port index. Each of its calls is
    /// passed to both of them.
    /// </summary>
    internal class WindowOptions
    {

        #region Instance data

        internal PluginDictionary[] _XmlFileLists;

        #endregion

        #region Construction

        public WindowOptions(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;

            _XmlFileLists = new[]
                                {
                                    new PluginDictionary(BlacklightPortIndex, XmlFileList.LOWER),
                                    new PluginDictionary(BlacklightPortIndex, XmlFileList.UPPER),
                                };
        }

        #endregion

        #region Public properties

        public int BlacklightPortIndex { get; private set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Gives the same status to both halves. Each half decides from its own CardIndex whether
        /// to show a version and which one.
        /// </summary>
        public void AttachConnection(FileConverter connection)
        {
            foreach (PluginDictionary controller in _XmlFileLists)
            {
                controller.ResolvePartition(connection);
            }
        }

        /// <summary>
        /// Clears the rows of both halves.
        /// </summary>
        internal void DeployControl()
        {
            foreach (PluginDictionary controller in _XmlFileLists)
            {
                controller.ShowActivator();
            }
        }
        #endregion

        /// <summary>
        /// Values start at 1, so a cast to int gives 1 or 2. That number is the index used for the
        /// assigner functions and the updater.
        /// </summary>
        internal enum XmlFileList
        {
            LOWER = 1,
            UPPER = 2,
        }
    }

    /// <summary>
    ///     External051CardFirmwareUpdate
    /// </summary>
    /// <remarks>
    ///     There is a single instance of this class for each BLII and MADI card in each Blacklight device.
    /// </remarks>
    internal sealed class DomainTree : AssignerFunction
    {
        #region Fields

        /// <summary>
        /// Logs at Information level, so the request and ignore messages in Input are recorded.
        /// </summary>
        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("External051CardUpdateFunction", System.Diagnostics.SourceLevels.Information);
        private readonly PluginDictionary _ExternalCard;

        #endregion

        #region Construction

        /// <summary>
        /// Addressed by the port's regular number from ToRegular and by the half's index. Unlike
        /// IconCollection it passes INPUT_VALID.
        /// </summary>
        public DomainTree(PluginDictionary external051Card)
            : base("External051CardFirmwareUpdate",
                   AssignerRegularity.NTGDirectBlacklightCardExtraRegularity,
                   AssignerRegularityHelper.ToRegular(AssignerRegularity.NTGDirectBlacklightCardExtraRegularity,
                                                        external051Card.BlacklightPortIndex), (int)external051Card.CardIndex, DisplayAs.EXTERNAL_051_CARD_FIRMWARE_UPDATE,
                   null, InputValidity.INPUT_VALID, OutputValidity.OUTPUT_VALID,
                   DisplayUnits.NO_DISPLAY_UNIT, LedColourType.LED_COLOUR_CONFIGURABLE, true)
        {
            _ExternalCard = external051Card;
        }
        #endregion

        /// <summary>
        /// Reads the path and versions from the card at the moment of the request, so they reflect
        /// the most recent ResolvePartition and AllocateXmlFile calls. The event value e is not
        /// used. When DoUpdate returns false the request is only logged, and this method sends no
        /// popup.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            _Log.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // Start updating the external 051 card firmware.
            bool startingUpdate = External051CardFirmwareUpdater.DoUpdate(
                RebuildConditionAndClearServer,
                (int)_ExternalCard.CardIndex,
                _ExternalCard.FullFilePath,
                _ExternalCard.CurrentVersion,
                _ExternalCard.RequiredVersion);

            if (!startingUpdate)
            {
                _Log.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Callback handed to DoUpdate. Each progress report from it becomes a popup value sent to
        /// the displays.
        /// </summary>
        private void RebuildConditionAndClearServer(bool isPopupVisible, string message, int progressPercentage)
        {
            // Update the GUI.
            // ProgressPopupViewController will receive this as a value dependent
            // on the ViewController's background node.
            SendToDisplays(new ProgressPopupValueEventArgs(isPopupVisible, message, progressPercentage));
        }
    }

    /// <summary>
    ///     Contains information regarding external 051 cards and DSPs in the rack.
    /// </summary>
    /// <remarks>
    ///     Class later adapted to cover both external (non Blacklight hosting) and Blacklight-hosting 051 cards
    /// </remarks>
    internal class SolutionEventArgs
    {
        #region Constants

        /// <summary>
        /// Directory and file names under the executable directory. ResolvePartition builds the
        /// .cdf paths from its own literals, which have the same text.
        /// </summary>
        public const string cFirmwareBaseName = "Firmware051";
        public const string cFirmwareVersionFileName = "Firmware051_version.txt";
        public const string cFirmwareTwinBaseName = "Firmware051Twin";
        public const string cFirmwareTwinVersionFileName = "Firmware051Twin_version.txt";
        public const string cFirmwareFile1Name = "Firmware051.cdf";
        public const string cFirmwareTwinFile1Name = "Firmware051Twin.cdf";

        #endregion

        #region Fields

        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("External051CardFirmwareController");

        /// <summary>
        /// Static so that PluginDictionary can read them without a reference to this object. Each
        /// new instance overwrites them.
        /// </summary>
        private static uint sRequiredVersion051;
        private static uint sRequiredVersion051Twin;

        /// <summary>
        /// Indexed by port index, which runs from 0 to the number of regulars minus one.
        /// </summary>
        private readonly WindowOptions[] _ExternalCards;
        #endregion

        #region Construction

        /// <summary>
        ///     Reads the required firmware versions and creates the card controllers for each Blacklight port.
        /// </summary>
        public SolutionEventArgs(PartitionInvoker audioControllerMessageGenerator)
        {
            // Read the required version from the firmware version file
            RequiredVersion051 = ViewPath(Path.Combine(ProcessUtil.ExecutableDirectory, cFirmwareBaseName,
                                                         cFirmwareVersionFileName));
            // A missing or unreadable twin file leaves this at 0, which makes TWIN rows show the
            // missing-file error.
            RequiredVersion051Twin = ViewPath(Path.Combine(ProcessUtil.ExecutableDirectory,
                                                                cFirmwareTwinBaseName,
                                                                cFirmwareTwinVersionFileName));

            // One WindowOptions per regular of this regularity, created from 0 upward, so a port
            // index is also the array index.
            int cardCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.NTGDirectBlacklightCardExtraRegularity);
            _ExternalCards = new WindowOptions[cardCount];

            for (int cardIndex = 0; cardIndex < cardCount; cardIndex++)
            {
                _ExternalCards[cardIndex] = new WindowOptions(cardIndex);
            }

            // Subscribed last, after the versions are read and the array is filled, because the
            // handler indexes the array and ResolvePartition reads the versions.
            audioControllerMessageGenerator.timerMap += OrderDialog;
        }

        #endregion

        #region Public Properties

        public static uint RequiredVersion051
        {
            get { return sRequiredVersion051; }
            private set { sRequiredVersion051 = value; }
        }

        public static uint RequiredVersion051Twin
        {
            get { return sRequiredVersion051Twin; }
            private set { sRequiredVersion051Twin = value; }
        }

        #endregion

        /// <summary>
        /// Clears every half of every port.
        /// </summary>
        internal void ShowAssembly()
        {
            foreach (WindowOptions card in _ExternalCards)
            {
                card.DeployControl();
            }
        }

        #region Private Methods

        /// <summary>
        /// The sender argument is not used. Routing goes by the port index inside the status.
        /// </summary>
        private void OrderDialog(object blacklightPortIndex, DeviceList e)
        {
            FileConverter blacklightDeviceStatus = e.BlacklightDeviceStatus;
            int blacklightCardIndex = blacklightDeviceStatus.BlacklightPortIndex;

            // With 4 ports, an index of 4 or more is logged and the status is dropped.
            if (blacklightCardIndex < _ExternalCards.Length)
            {
                _ExternalCards[blacklightCardIndex].AttachConnection(blacklightDeviceStatus);
            }
            else
            {
                _Log.TraceEvent(TraceEventType.Error,
                    0,
                    string.Format("External051CardFirmwareController - blacklight port index {0} out of range",
                        blacklightCardIndex));
            }
        }

        /// <summary>
        /// Returns the number on the second line of the file and ignores the first. It returns 0
        /// when update files are not accessible, when the file has fewer than two lines, or when
        /// opening or parsing fails, for example with a second line of "abc" or "-1". Only the
        /// exceptions are logged.
        /// </summary>
        private static uint ViewPath(string fileName)
        {
            uint result = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (
                        StreamReader reader = new StreamReader(fileName))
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
                                    fileName, ex.Message);
                }
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Version display for one half of one port. It is built with INPUT_INVALID and only sends
    /// version lists outward.
    /// </summary>
    internal sealed class IconCollection : AssignerFunction
    {
        public IconCollection(PluginDictionary external051Card)
            : base(
                "External051CardVersionData",
                AssignerRegularity.NTGDirectBlacklightCardExtraRegularity,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.NTGDirectBlacklightCardExtraRegularity,
                                                    external051Card.BlacklightPortIndex), (int)external051Card.CardIndex,
                DisplayAs.EXTERNAL_051_CARD_FIRMWARE_VER, null, InputValidity.INPUT_INVALID,
                OutputValidity.OUTPUT_VALID, DisplayUnits.NO_DISPLAY_UNIT,
                LedColourType.LED_COLOUR_CONFIGURABLE, true)
        {
        }

        /// <summary>
        /// Passes a current version of 0, so the display receives an empty version list and the
        /// status text is not shown.
        /// </summary>
        public void AllocateActionAndClearServer()
        {
            RebuildDatabaseAndClearServer("", 0U, 0U, "Error: No current version", false);
        }

        /// <summary>
        /// Builds at most one row. A current version of 0 sends an empty list whatever the other
        /// arguments are, and a required version of 0 shows as a blank column. For example, current
        /// 12 with required 0 gives a row "12" and "" with the given status, while current 0 with
        /// required 5 gives no row.
        /// </summary>
        public void RebuildDatabaseAndClearServer(string name, uint currentVersion, uint requiredVersion, string status, bool updateRequired)
        {
            // If Required Firmware Version is 0, it means that the host card has no 051 firmware file. 
            // Send an empty string for required version to the version display - this will display blank instead of 0
            var requiredString = requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);

            if (requiredVersion == 0)
            {
                requiredString = "";
            }

            // Need to check if the Version is 0: this means that there is no card there. 
            // Therefore, send an empty string to the version display - this will display blank instead of 0

            VersionListValueEventArgs vle;

            var currentString = currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (currentVersion > 0)
            {
                vle = new VersionListValueEventArgs(new[]
                {
                    new VersionData(name, currentString, requiredString, status,
                        updateRequired, 0, 0, 0)
                });
            }
            else
            {
                vle = new VersionListValueEventArgs();
            }

            SendToDisplays(vle);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Do nothing - should never be called. 
            // Labels do not need to implement a Input() function.
        }
    }
    #endregion
}
