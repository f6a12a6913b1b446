/*
 * Tracks the firmware of the external 051 cards on each blacklight port and offers a
 * press-and-hold update per card. AddinSettings reads the required single and twin versions from
 * text files, creates one DriveService per port and subscribes to device-model change events. Each
 * event is routed by port index to that port's DriveService, which hands it to its two
 * TeltanexHelper cards (image One and Two). Each card picks its firmware file, required version
 * and label from the reported device type and pushes a version row through its IconEditor. Its
 * PackageSettings function starts the update using the card's latest path and versions.
 * MenuEventArgs separately copies per-block flags from queue messages into a process store.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Connection = PRIRORA.AudioEngineLib.Connection;

namespace AudioEngine
{
    /// <summary>
    /// State for one card on one port. The file path and the current and required versions set by
    /// the last device report are what PackageSettings hands to the updater.
    /// </summary>
    internal class TeltanexHelper
    {
        private readonly IconEditor containerInstance;
        private string logCount;
        private uint versionAvailable, managerList;
        private readonly int dataInitialized;
        private readonly DriveService.ImageInfo currentFilter;

        private static readonly SeverityTraceSource categoryHeader = new SeverityTraceSource("External051Card");

        public TeltanexHelper(int categoryHeader, DriveService.ImageInfo containerInstance)
        {
            dataInitialized = categoryHeader;
            currentFilter = containerInstance;

            // The update function is given this card so that its input handler can read the card's
            // properties later. The created object is not kept here.
            new PackageSettings(this);

            this.containerInstance = new IconEditor(this);

            // The card starts with its row cleared until a device report arrives.
            IncreaseWindow();
        }

        #region properties

        public string FullFilePath
        {
            get { return logCount; }
            private set { logCount = value; }
        }

        public uint CurrentVersion
        {
            get { return versionAvailable; }
            private set { versionAvailable = value; }
        }

        public uint RequiredVersion
        {
            get { return managerList; }
            private set { managerList = value; }
        }

        public int BlacklightPortIndex
        {
            get { return dataInitialized; }
        }

        public DriveService.ImageInfo CardIndex
        {
            get { return currentFilter; }
        }

        #endregion properties

        #region public methods

        /// <summary>
        /// A missing required version is checked before equality, so a card reporting 0 against a
        /// required 0 is not treated as up to date. Only a real mismatch passes true, which marks
        /// the row as needing an update.
        /// </summary>
        public void DeployDockingPane(string categoryHeader, uint containerInstance, uint logCount)
        {
            CurrentVersion = containerInstance;

            if (logCount == 0)
            {
                this.containerInstance.RegisterBitmapAndClonePane(categoryHeader, CurrentVersion, logCount, "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == logCount)
            {
                this.containerInstance.RegisterBitmapAndClonePane(categoryHeader, CurrentVersion, logCount, "Up to date", false);
                return;
            }

            this.containerInstance.RegisterBitmapAndClonePane(categoryHeader, CurrentVersion, logCount,
                              "Press and hold button to start update (refer to install notes)", true);
        }

        #endregion public methods
        /// <summary>
        /// Sends a row with current version 0, which IconEditor turns into an empty list, so the
        /// card's row is cleared.
        /// </summary>
        internal void IncreaseWindow()
        {
            containerInstance.CloseSelectionAndClonePane();
        }

        /// <summary>
        /// Each case sets the file path and required version before DeployDockingPane, so a later
        /// update press uses the firmware that matches the reported device type.
        /// </summary>
        public void InsertTeltanex(DeviceDictionary categoryHeader)
        {
            switch (categoryHeader.InsertTeltanex)
            {
                case BlacklightDeviceType.Main:
                    IncreaseWindow();
                    break;

                // A single concentrator has one card, so only image One shows a row, using the
                // lower version. Image Two is cleared.
                case BlacklightDeviceType.Hc:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051.cdf");
                    RequiredVersion = AddinSettings.RequiredVersion051;
                    switch (CardIndex)
                    {
                        case DriveService.ImageInfo.One:
                            DeployDockingPane(string.Format("{0}{1}", "BLII/MADI Concentrator 051 Card ", BlacklightPortIndex), categoryHeader.LowerVer, 
                                RequiredVersion);
                            break;

                        case DriveService.ImageInfo.Two:
                            IncreaseWindow();
                            break;
                    }
                    break;

                // A twin has two cards: image One reads the lower version and image Two the upper,
                // labelled with suffix a or b. For example, port 3 gives "BLII/MADI Concentrator
                // 051 Card 3a" and "BLII/MADI Concentrator 051 Card 3b".
                case BlacklightDeviceType.HcTwin:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin.cdf");
                    RequiredVersion = AddinSettings.RequiredVersion051Twin;
                    switch (CardIndex)
                    {
                        case DriveService.ImageInfo.One:
                            DeployDockingPane(string.Format("{0}{1}{2}", "BLII/MADI Concentrator 051 Card ", BlacklightPortIndex, "a"), categoryHeader.LowerVer,
                                RequiredVersion);
                            break;

                        case DriveService.ImageInfo.Two:
                            DeployDockingPane(string.Format("{0}{1}{2}", "BLII/MADI Concentrator 051 Card ", BlacklightPortIndex, "b"), categoryHeader.UpperVer,
                                RequiredVersion);
                            break;
                    }
                    break;

                // External units are only logged and cleared. Device types not listed in this
                // switch leave the card unchanged.
                case BlacklightDeviceType.HcExternal:
                    TeltanexHelper.categoryHeader.TraceEvent(TraceEventType.Information, 0,
                        "SetDeviceType - ResetCurrentVersion as we don't handle BlacklightDeviceType.HCExternal");
                    IncreaseWindow();
                    break;
            }
        }
    }

    /// <summary>
    /// Copies a per-block boolean from queue messages on one network id into the matching blocks of
    /// a process store.
    /// </summary>
    internal class MenuEventArgs<T> where T : ProcessBlock, DirectoryAttribute
    {
        private readonly DspConnections categoryHeader;
        private readonly ProcessStore<T> containerInstance;

        public MenuEventArgs(ProcessStore<T> categoryHeader, int containerInstance, DspConnections logCount)
        {
            this.containerInstance = categoryHeader;
            this.categoryHeader = logCount;
            // Messages registered here are filtered in LoadActivity by whether they came from the
            // active connection.
            this.categoryHeader.RegisterNetwork(containerInstance, LoadActivity);
        }

        private void LoadActivity(QueueLoader categoryHeader)
        {
            if (this.categoryHeader.MessageSourceIsActiveConnection(categoryHeader.RegisterNetwork))
            {
                // The payload is a count followed by that many pairs of block index and flag. For
                // example, 2, 0, true, 5, false sets block 0 to true and block 5 to false.
                uint noOfProcBlocks = categoryHeader.UnregisterResource();
                for (int m = 0; m < noOfProcBlocks; m++)
                {
                    int procIndex = (int) categoryHeader.UnregisterResource();
                    // Both values of a pair are read before the range check. An index beyond the
                    // store is skipped without misaligning the pairs that follow.
                    bool printStatus = categoryHeader.QuoteContext();
                    if (procIndex < containerInstance.IncreaseAction())
                    {
                        T block = containerInstance.LoadActivity(procIndex);
                        if (block != null)
                        {
                            block.PrintBitmap = printStatus;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups the two possible 051 cards on one blacklight port. The ImageInfo values One and Two
    /// also become each card's assigner index.
    /// </summary>
    internal class DriveService
    {
        internal enum ImageInfo
        {
            One = 1,
            Two,
        }

        private int categoryHeader;
        internal TeltanexHelper[] containerInstance;

        public DriveService(int categoryHeader)
        {
            BlacklightPortIndex = categoryHeader;
            containerInstance = new[] { new TeltanexHelper(BlacklightPortIndex, ImageInfo.One), new TeltanexHelper(BlacklightPortIndex, ImageInfo.Two) };
        }

        public int BlacklightPortIndex
        {
            get { return categoryHeader; }
            private set { categoryHeader = value; }
        }

        /// <summary>
        /// Both cards see every report and each decides from the device type and its own image
        /// whether it shows a row.
        /// </summary>
        public void LoadActivity(DeviceDictionary categoryHeader)
        {
            foreach (TeltanexHelper card in containerInstance)
            {
                card.InsertTeltanex(categoryHeader);
            }
        }

        internal void IncreaseAction()
        {
            foreach (var card in containerInstance)
            {
                card.IncreaseWindow();
            }
        }
    }

    /// <summary>
    /// Update function for one card, addressed by its port and by card index 1 or 2.
    /// </summary>
    internal sealed class PackageSettings : AssignerFunction
    {
        private readonly TeltanexHelper userDataPosition;

        public PackageSettings(TeltanexHelper categoryHeader)
            : base("External051CardFirmwareUpdate", AssignerRegularity.BlacklightPort,
                    AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, categoryHeader.BlacklightPortIndex), (int)categoryHeader.CardIndex,
                    DisplayAs.VoidProgressPopup, null, InputValidity.Logical, OutputValidity.Present,
                    DisplayUnits.None, LedColourType.Colour, true)
        {
            this.userDataPosition = categoryHeader;
        }

        private static readonly SeverityTraceSource containerInstance = new SeverityTraceSource("External051CardUpdateFunction", SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            containerInstance.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
            // The card's path and versions are read at press time, so they reflect the most recent
            // device report. A false return is logged as another update in progress, and the press
            // is otherwise ignored.
            if (!External051CardFirmwareUpdater.DoUpdate(RebuildVectorAndClonePane, (int)userDataPosition.CardIndex,
                                                        userDataPosition.FullFilePath, userDataPosition.CurrentVersion,
                                                        userDataPosition.RequiredVersion))
            {
                containerInstance.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Progress callback handed to the updater. Each call becomes a popup update on this
        /// function's displays.
        /// </summary>
        private void RebuildVectorAndClonePane(bool categoryHeader, string containerInstance, int logCount)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(categoryHeader, containerInstance, logCount));
        }
    }

    /// <summary>
    /// Owns the per-port card groups and the two required versions shared by all of them.
    /// </summary>
    internal class AddinSettings
    {
        public const string
            containerInstance = "Firmware051",
            logCount = "Firmware051_version.txt",
            versionAvailable = "Firmware051Twin",
            managerList = "Firmware051Twin_version.txt",
            dataInitialized = "Firmware051.cdf",
            currentFilter = "Firmware051Twin.cdf";

        /// <summary>
        /// Backing fields for the two required versions. A value of 0 means the version file was
        /// missing or unreadable, or update files are not accessible.
        /// </summary>
        private static uint optionsInstance, propStoreCollection;
        private readonly DriveService[] rootWindow;

        public AddinSettings(TreeNodeManager categoryHeader)
        {
            // Required versions are static and set here before any DriveService is built, because
            // TeltanexHelper reads them when device reports arrive.
            RequiredVersion051 = FormatXmlFile(Path.Combine(ProcessUtil.ExecutableDirectory, containerInstance, logCount));
            RequiredVersion051Twin = FormatXmlFile(Path.Combine(ProcessUtil.ExecutableDirectory, versionAvailable, managerList));
            // One DriveService is created per blacklight port, so the port index in a report maps
            // directly to an array slot.
            int noOfBlCards = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPort);

            rootWindow = new DriveService[noOfBlCards];
            // create required firmware update managers
            for (int componentId = 0; componentId < noOfBlCards; componentId++)
            {
                rootWindow[componentId] = new DriveService(componentId);
            }

            // register for bl device model changes
            categoryHeader.optionsInstance += EnableTeltanex;
        }

        private static readonly SeverityTraceSource categoryHeader = new SeverityTraceSource("External051CardFirmwareController", SourceLevels.Verbose);

        public static uint RequiredVersion051
        {
            get { return optionsInstance; }
            private set { optionsInstance = value; }
        }

        public static uint RequiredVersion051Twin
        {
            get { return propStoreCollection; }
            private set { propStoreCollection = value; }
        }

        /// <summary>
        /// A report for a port beyond the created groups is logged instead of indexing past the
        /// array.
        /// </summary>
        private void EnableTeltanex(object categoryHeader, EditorInfo containerInstance)
        {
            int portIndex = containerInstance.BlacklightDeviceStatus.BlacklightPortIndex;
            if (portIndex < rootWindow.Length)
            {
                rootWindow[portIndex].LoadActivity(containerInstance.BlacklightDeviceStatus);
            }
            else
            {
                AddinSettings.categoryHeader.TraceEvent(TraceEventType.Error, 0,
                    "External051CardFirmwareController - blacklight port index {0} out of range", portIndex);
            }
        }

        /// <summary>
        /// Reads the second line of a version file as an unsigned number. A file with fewer than
        /// two lines, a non-numeric line or any read error returns 0, and errors are logged.
        /// </summary>
        private static uint FormatXmlFile(string categoryHeader)
        {
            uint result = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader descrambler = new StreamReader(categoryHeader))
                    {
                        // number on second line
                        descrambler.ReadLine();
                        string versionData = descrambler.ReadLine();
                        if (versionData != null)
                        {
                            result = UInt32.Parse(versionData);
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    AddinSettings.categoryHeader.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        categoryHeader, ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Clears every card row on every port.
        /// </summary>
        internal void BuildBitmap()
        {
            foreach (var card in rootWindow)
            {
                card.IncreaseAction();
            }
        }
    }

    /// <summary>
    /// Version-display function for one card. It takes no input.
    /// </summary>
    internal sealed class IconEditor : AssignerFunction
    {
        public IconEditor(TeltanexHelper categoryHeader)
            : base("External051CardVersionData", AssignerRegularity.BlacklightPort,
                    AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, categoryHeader.BlacklightPortIndex), (int)categoryHeader.CardIndex,
                    DisplayAs.Message, null, InputValidity.Absent, OutputValidity.Present,
                    DisplayUnits.None, LedColourType.Colour, true)
        {}

        public void CloseSelectionAndClonePane()
        {
            RegisterBitmapAndClonePane("", 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// A required version of 0 is shown blank. A current version of 0 replaces the row with an
        /// empty list, so the status text is dropped. For example, current 12 with required 0 gives
        /// a row showing 12 with a blank required column.
        /// </summary>
        public void RegisterBitmapAndClonePane(string categoryHeader, uint containerInstance, uint logCount, string versionAvailable, bool managerList)
        {
            string prevRevision = logCount.ToString(CultureInfo.InvariantCulture);
            if (logCount == 0)
            {
                prevRevision = "";
            }

            VersionListValueEventArgs vleva;

            string currentRevision = containerInstance.ToString(CultureInfo.InvariantCulture);
            if (containerInstance > 0)
            {
                vleva = new VersionListValueEventArgs(new[]
                                {
                                    new VersionData(categoryHeader, currentRevision, prevRevision, versionAvailable, managerList, 0, 0, 0)
                                });
            }
            else
            {
                vleva = new VersionListValueEventArgs();
            }

            SendToDisplays(vleva);
        }

        protected override void Input(ValueEventArgs e)
        {}
    }
}
