/*
 * Builds the per-console system setup page by creating a fixed set of child view models,
 * registering them with the container and exposing each through a read-only property. The
 * constructor subscribes to the shared MenuListsManager, so each change to its soft key display
 * list pushes a freshly assembled menu into SoftKeyFunctionGroupManager. Load opens one
 * per-console assigner scope, lets the children load in it, binds this class's own nine controls
 * by name and wires a backup control to the "BackupLogs" network function. BackupData depends on
 * Load having run first. ExportUniqueConsoleIdData writes the console ID, hardware rows and LAN
 * MAC address as CSV text to a removable drive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.SetupMenu.ViewModels.Live.DawControl;
using PRIRORA.SetupMenu.ViewModels.Live.Setup;
using PRIRORA.SetupMenu.ViewModels.Live.Versioning;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Brightness;
using PRIRORA.ViewModel.Licence;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.Metering;
using Assigner = PRIRORA.AssignerLib.Assigner;
using PRIRORA.NetworkTypes;
using ConsoleNameViewModel = PRIRORA.UIFramework.Assigner.ConsoleNameViewModel;
using PRIRORA.FrontPanel.Data;
using PRIRORA.GUIUtils;
using HardwareInformation = PRIRORA.TalbeVik.HardwareInformation;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// View model for the system setup page
    /// </summary>
    public sealed class SystemSetup : ContainerViewModel
    {
        /// <summary>
        /// The regularity of the SystemSetup object.
        /// This is required for hosting - SystemSetup needs to be registered from
        /// within the context of an individual console.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        /// <summary>
        /// Stays null until Load creates it, so BackupData, which calls Send on it, only works once
        /// Load has run.
        /// </summary>
        private EventAssignerControl _dataSetId;

        #region Private variables referencing child views

        private readonly BrightnessSetupViewModel _brightnessSetup;

        private readonly ClockingSetupViewModel _clockingSetup;

        private readonly ConnectivityViewModel _connectivity;

        private readonly ConsoleNameViewModel _consoleName;

        private readonly DawControlViewModel _dawControl;

        private readonly ExternalControlSetupViewModel _externalControl;

        private readonly ExternalScreenSetupViewModel _externalScreen;

        private readonly FirmwareToggleViewModel _firmwareToggle;

        private readonly HardwareConfigViewModel _hardwareConfig;

        private readonly InputViewModel _keyboardInputLanguageCulture;

        private readonly LedSwitchAssignerControlViewModel _btnCalibrateFaders;

        private readonly LedSwitchAssignerControlViewModel _btnDoTileDetection;

        private readonly LedSwitchAssignerControlViewModel _btnStatusBarTimeIsTimeOfDay;

        private readonly LedSwitchAssignerControlViewModel _btnTileTestMoleCtrl;

        private readonly LedSwitchAssignerControlViewModel _btnTileTestOffCtrl;

        private readonly LedSwitchAssignerControlViewModel _btnTileTestOnCtrl;

        private readonly LedSwitchAssignerControlViewModel _btnTileTestSoakCtrl;

        private readonly MenuListsManager _softKeyFunctions;

        private readonly MeteringSetupViewModel _meteringSetup;

        private readonly ModelSetupViewModel _modelSetup;

        private readonly OutputSetupViewModel _outputSetup;

        private readonly PanFolddownsViewModel _panFolddown;

        private readonly PressHoldDurationViewModel _pressHoldDuration;

        private readonly QueryModeSetup _queryModeSetup;

        private readonly SampleRateSetupViewModel _sampleRateSetup;

        private readonly ServiceSetupViewModel _serviceSetup;

        private readonly SoloSetupViewModel _solo;

        private readonly RehearseModeSetupViewModel _rehearseGroups;

        private readonly SoftKeyAssignmentsViewModel _channelViewUserKeyAssignments;

        private readonly SoftKeyAssignmentsViewModel _menuSoftKeyAssignments;

        private readonly SoftKeyAssignmentsViewModel _userSoftKeyAssignments;

        private readonly SwitchFollowingSetup _switchFollowingSetup;

        private readonly TelnetSetupViewModel _telnetSetup;

        private readonly TileSetupViewModel _tileSetup;

        private readonly UpdateViewModel _update;

        private readonly ValueDisplayStringViewModel _operatingLevel;

        private readonly LicenceDetailsViewModel _licenceDetails;

        private readonly AboutWindowViewModel _aboutWindowViewModel;
        #endregion

        
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SystemSetup()
        {
            // Each field is assigned inside the argument list, so the same instance is stored for
            // its property and handed to AddChildren. Readonly fields can only be set in a
            // constructor, which is why this happens here. The soft key models get 16 for
            // ChannelViewUserKeys and 10 each for Menu and MasterUser.
            AddChildren(
                _brightnessSetup = new BrightnessSetupViewModel(),
                _clockingSetup = new ClockingSetupViewModel(),
                _connectivity = new ConnectivityViewModel(),
                _consoleName = new ConsoleNameViewModel(),
                _dawControl = new DawControlViewModel(),
                _externalControl = new ExternalControlSetupViewModel(),
                _externalScreen = new ExternalScreenSetupViewModel(),
                _firmwareToggle = new FirmwareToggleViewModel(),
                _hardwareConfig = new HardwareConfigViewModel(),
                _keyboardInputLanguageCulture = new InputViewModel(),
                _btnCalibrateFaders = new LedSwitchAssignerControlViewModel(),
                _btnDoTileDetection = new LedSwitchAssignerControlViewModel(),
                _btnStatusBarTimeIsTimeOfDay = new LedSwitchAssignerControlViewModel(),
                _btnTileTestMoleCtrl = new LedSwitchAssignerControlViewModel(),
                _btnTileTestOffCtrl = new LedSwitchAssignerControlViewModel(),
                _btnTileTestOnCtrl = new LedSwitchAssignerControlViewModel(),
                _btnTileTestSoakCtrl = new LedSwitchAssignerControlViewModel(),
                _meteringSetup = new MeteringSetupViewModel(),
                _modelSetup = new ModelSetupViewModel(),
                _outputSetup = new OutputSetupViewModel(),
                _panFolddown = new PanFolddownsViewModel(),
                _pressHoldDuration = new PressHoldDurationViewModel(),
                _queryModeSetup = new QueryModeSetup(),
                _sampleRateSetup = new SampleRateSetupViewModel(),
                _serviceSetup = new ServiceSetupViewModel(),
                _solo = new SoloSetupViewModel(),
                _rehearseGroups = new RehearseModeSetupViewModel(),
                _channelViewUserKeyAssignments = new SoftKeyAssignmentsViewModel(16, SoftKeyGroupId.ChannelViewUserKeys),
                _menuSoftKeyAssignments = new SoftKeyAssignmentsViewModel(10, SoftKeyGroupId.Menu),
                _userSoftKeyAssignments = new SoftKeyAssignmentsViewModel(10, SoftKeyGroupId.MasterUser),
                _switchFollowingSetup = new SwitchFollowingSetup(),
                _telnetSetup = new TelnetSetupViewModel(),
                _tileSetup = new TileSetupViewModel(),
                _update = new UpdateViewModel(new LiveUpdater()),
                _operatingLevel = new ValueDisplayStringViewModel(),
                _licenceDetails = new LicenceDetailsViewModel(),
                _aboutWindowViewModel = new AboutWindowViewModel());

            // The menu manager is a shared singleton rather than a child, so it is not passed to
            // AddChildren and no other instance is created for this page.
            _softKeyFunctions = Singleton<MenuListsManager>.Instance;
            // This subscribes through the SoftKeyFunctions property, which reads
            // _softKeyFunctions, so the field must be assigned on the line above first.
            SoftKeyFunctions.SoftKeyFunctionDisplayListChanged += OnSoftKeyFunctionDisplayListChanged;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Static, so all SystemSetup instances log through one source named "SystemSetupViewModel"
        /// at Information level.
        /// </summary>
        private static readonly SeverityTraceSource TheTrace = new GuiSeverityTraceSource("SystemSetupViewModel", SourceLevels.Information);
        private void OnSoftKeyFunctionDisplayListChanged(object sender, EventArgs e)
        {
            // Sender and arguments are ignored, and every change notice triggers a full rebuild
            // rather than an incremental update.
            RefreshSoftKeyFunctions();
        }
        /// <summary>
        /// Asks the manager to assemble the soft key menu, flattens it into items and hands those,
        /// with the context labels and the preserved obsolete items, to the group manager in one
        /// call.
        /// </summary>
        private void RefreshSoftKeyFunctions()
        {
            var menuList = SoftKeyFunctions.AssembleSoftKeyMenu();
            // When no menu can be assembled, the group manager is not called at all, so it keeps
            // whatever functions it was last given.
            if (menuList == null)
            {
                return;
            }
            // ToArray takes a fixed snapshot, so the group manager receives a finished array
            // rather than a lazy sequence that would be evaluated later.
            var menuItemList = menuList
                .ExtractItems()
                .ToArray();
            var contextLabels = SoftKeyFunctions.ContextLabels;
            // The third argument is a static list on MenuListsManager, passed with every refresh
            // so those obsolete items are kept alongside the current ones.
            SoftKeyFunctionGroupManager.TheInstance.RefreshFunctions(menuItemList, contextLabels, MenuListsManager.ObsoleteSoftKeyMenuItemsToBePreserved);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Brightness setup
        /// </summary>
        public BrightnessSetupViewModel BrightnessSetup
        {
            get { return _brightnessSetup; }
        }

        /// <summary>
        /// Clocking setup model data
        /// </summary>
        public ClockingSetupViewModel ClockingSetup
        {
            get { return _clockingSetup; }
        }

        /// <summary>
        /// Connectivity view
        /// </summary>
        public ConnectivityViewModel Connectivity
        {
            get { return _connectivity; }
        }

        /// <summary>
        /// Console name
        /// </summary>
        public ConsoleNameViewModel ConsoleName
        {
            get { return _consoleName; }
        }

        /// <summary>
        /// DAW control settings view
        /// </summary>
        public DawControlViewModel DawControl
        {
            get { return _dawControl; }
        }

        /// <summary>
        /// External control settings
        /// </summary>
        public ExternalControlSetupViewModel ExternalControl
        {
            get { return _externalControl; }
        }

        /// <summary>
        /// External screen
        /// </summary>
        public ExternalScreenSetupViewModel ExternalScreen
        {
            get { return _externalScreen; }
        }

        /// <summary>
        /// Firmware toggle
        /// </summary>
        public FirmwareToggleViewModel FirmwareToggle
        {
            get { return _firmwareToggle; }
        }

        /// <summary>
        /// Hardware config
        /// </summary>
        public HardwareConfigViewModel HardwareConfig
        {
            get { return _hardwareConfig; }
        }

        /// <summary>
        /// Keyboard (language and culture used to change encoding of keyboard text input. e.g. name of channels)
        /// </summary>
        public InputViewModel KeyboardInputLanguageCulture
        {
            get
            {
                return _keyboardInputLanguageCulture;
            }
        }

        /// <summary>
        /// Calibrate faders
        /// </summary>
        public LedSwitchAssignerControlViewModel CalibrateFadersButton
        {
            get { return _btnCalibrateFaders; }
        }

        /// <summary>
        /// Do tile detection
        /// </summary>
        public LedSwitchAssignerControlViewModel DoTileDetectionButton
        {
            get { return _btnDoTileDetection; }
        }

        /// <summary>
        /// Status bar time is time of day: Toggles display of local time or production time in channel status bars
        /// </summary>
        public LedSwitchAssignerControlViewModel StatusBarTimeIsTimeOfDay
        {
            get { return _btnStatusBarTimeIsTimeOfDay; }
        }

        /// <summary>
        /// Tile test mole
        /// </summary>
        public LedSwitchAssignerControlViewModel TileTestMoleCtrl
        {
            get { return _btnTileTestMoleCtrl; }
        }

        /// <summary>
        /// Tile test off
        /// </summary>
        public LedSwitchAssignerControlViewModel TileTestOffCtrl
        {
            get { return _btnTileTestOffCtrl; }
        }

        /// <summary>
        /// Tile test on
        /// </summary>
        public LedSwitchAssignerControlViewModel TileTestOnCtrl
        {
            get { return _btnTileTestOnCtrl; }
        }

        /// <summary>
        /// Tile test soak
        /// </summary>
        public LedSwitchAssignerControlViewModel TileTestSoakCtrl
        {
            get { return _btnTileTestSoakCtrl; }
        }

        /// <summary>
        /// Soft key functions
        /// </summary>
        public MenuListsManager SoftKeyFunctions
        {
            get { return _softKeyFunctions; }
        }

        /// <summary>
        /// Metering setup
        /// </summary>
        public MeteringSetupViewModel MeteringSetup
        {
            get { return _meteringSetup; }
        }

        /// <summary>
        /// Model setup
        /// </summary>
        public ModelSetupViewModel ModelSetup
        {
            get { return _modelSetup; }
        }

        /// <summary>
        /// Output setup
        /// </summary>
        public OutputSetupViewModel OutputSetup
        {
            get { return _outputSetup; }
        }

        /// <summary>
        /// Pan folddown 
        /// </summary>
        public PanFolddownsViewModel PanFolddown
        {
            get { return _panFolddown; }
        }

        /// <summary>
        /// Press hold duration
        /// </summary>
        public PressHoldDurationViewModel PressHoldDuration
        {
            get { return _pressHoldDuration; }
        }

        /// <summary>
        /// Query mode setup
        /// </summary>
        public QueryModeSetup QueryModeSetup
        {
            get { return _queryModeSetup; }
        }

        /// <summary>
        /// Sample rate setup
        /// </summary>
        public SampleRateSetupViewModel SampleRateSetup
        {
            get { return _sampleRateSetup; }
        }

        /// <summary>
        /// Service setup
        /// </summary>
        public ServiceSetupViewModel ServiceSetup
        {
            get { return _serviceSetup; }
        }

        /// <summary>
        /// Solo mode setups
        /// </summary>
        public SoloSetupViewModel Solo
        {
            get { return _solo; }
        }

        /// <summary>
        /// Rehearse mode setups
        /// </summary>
        public RehearseModeSetupViewModel RehearseGroups
        {
            get { return _rehearseGroups; }
        }

        /// <summary>
        /// Channel view user key assignments
        /// </summary>
        public SoftKeyAssignmentsViewModel ChannelViewUserKeyAssignments
        {
            get { return _channelViewUserKeyAssignments; }
        }

        /// <summary>
        /// Menu soft key assignments
        /// </summary>
        public SoftKeyAssignmentsViewModel MenuSoftKeyAssignments
        {
            get { return _menuSoftKeyAssignments; }
        }

        /// <summary>
        /// User soft key assignments
        /// </summary>
        public SoftKeyAssignmentsViewModel UserSoftKeyAssignments
        {
            get { return _userSoftKeyAssignments; }
        }

        /// <summary>
        /// Switch following
        /// </summary>
        public SwitchFollowingSetup SwitchFollowingSetup
        {
            get { return _switchFollowingSetup; }
        }

        /// <summary>
        /// Telnet setup
        /// </summary>
        public TelnetSetupViewModel TelnetSetup
        {
            get { return _telnetSetup; }
        }

        /// <summary>
        /// Tile setup
        /// </summary>
        public TileSetupViewModel TileSetup
        {
            get { return _tileSetup; }
        }

        /// <summary>
        /// Update view
        /// </summary>
        public UpdateViewModel Update
        {
            get { return _update; }
        }

        /// <summary>
        /// Operating level
        /// </summary>
        public ValueDisplayStringViewModel OperatingLevel
        {
            get { return _operatingLevel; }
        }

        /// <summary>
        /// Licence details
        /// </summary>
        public LicenceDetailsViewModel LicenceDetails
        {
            get { return _licenceDetails; }
        }

        /// <summary>
        /// General info about the console.
        /// </summary>
        public AboutWindowViewModel AboutWindowViewModel
        {
            get { return _aboutWindowViewModel; }
        }
        #endregion

        /// <summary>
        /// base.Load runs first, and only then is the per-console scope built and used for children
        /// and controls.
        /// </summary>
        public override void Load()
        {
            base.Load();
            // Regularity is the class constant PerConsole, and Regular is whatever
            // AssignerRegularityHelper.Min returns for it. Together they describe the scope every
            // control below is built in.
            var parentScope = new AssignerScope
            {
                Regularity = Regularity,
                Regular = AssignerRegularityHelper.Min(Regularity)
            };
            // The scope is disposed when this block ends, so child loading, control building,
            // Extend and the values copied into _dataSetId must all happen inside it.
            using (var scope = parentScope)
            {
                // Children are loaded in the same scope before this class binds its own controls.
                LoadAllScopedChildren(scope);
                // Maps each of this class's nine controls to its assigner name, here identical to
                // the property name. Dictionary keys must be distinct instances: the seven LED
                // switch controls are separate objects, so none collides.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {KeyboardInputLanguageCulture, "KeyboardInputLanguageCulture"},
                    {OperatingLevel, "OperatingLevel"},
                    {StatusBarTimeIsTimeOfDay, "StatusBarTimeIsTimeOfDay"},
                    {TileTestOffCtrl, "TileTestOffCtrl"},
                    {TileTestOnCtrl, "TileTestOnCtrl"},
                    {TileTestSoakCtrl, "TileTestSoakCtrl"},
                    {TileTestMoleCtrl, "TileTestMoleCtrl"},
                    {CalibrateFadersButton, "CalibrateFadersButton"},
                    {DoTileDetectionButton, "DoTileDetectionButton"},
                });
                // A child scope for "DataVm". Only its NamePrefix is used, to form the backup
                // control's id as that prefix followed by ".BackupData".
                var dataScope = scope.Extend("DataVm");
                // Regularity, Regular and Index are taken from the outer scope, not from
                // dataScope, so the backup control has the same per-console addressing as the
                // other controls.
                _dataSetId = new EventAssignerControl(dataScope.NamePrefix + ".BackupData", scope.Regularity, scope.Regular, scope.Index);
                // Binds the new control's Id to the "BackupLogs" network function, declared
                // PerConsole with the two zero arguments and the ControlSurface location. After
                // this, pressing the control goes to that function.
                Assigner.TheAssigner.AssignById(_dataSetId.Id,
                    new NetworkFunctionId("BackupLogs", AssignerRegularity.PerConsole, 0, 0,
                        AssignerFunctionLocation.ControlSurface));
            }
        }

        #region Internal Methods

        /// <summary>
        /// Backs up the data
        /// </summary>
        public void BackupData()
        {
            // Sends a single Press event through the control that Load bound to "BackupLogs". No
            // release event follows.
            _dataSetId.Send(SwitchValueEventArgs.Press);
        }

        /// <summary>
        /// Exports the unique console serial id data.
        /// </summary>
        public void ExportUniqueConsoleIdData()
        {
            // Writes "PRIRORA_ID.csv" to the first removable drive. Every failure is logged and
            // swallowed, so the caller never sees an exception and gets no result back.
            TheTrace.TraceInformation("User requested export of unique console ID data.");
            try
            {
                // Takes the first removable drive in the order GetDrives returns them. If several
                // are inserted, only that first one receives the file.
                var usbDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
                // With no removable drive, an error is logged and the method returns without
                // writing anything or throwing.
                if (usbDrive == null)
                {
                    TheTrace.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
                    return;
                }
                // The target is the drive root, then SystemFilePaths.ProductExportRootDirName,
                // then "UniqueConsoleIdData". Path.Combine adds the separators between the three
                // parts.
                var dir = Path.Combine(usbDrive.Name, SystemFilePaths.ProductExportRootDirName, "UniqueConsoleIdData");
                if (!Directory.Exists(dir))
                {
                    // CreateDirectory also creates the export root folder if that is missing too.
                    Directory.CreateDirectory(dir);
                }
                // The StreamWriter is opened on a path, so an existing PRIRORA_ID.csv is
                // overwritten. The using block flushes and closes the file even if writing throws.
                using (var logWriter = new StreamWriter(Path.Combine(dir, "PRIRORA_ID.csv")))
                {
                    // WriteLine adds one more line break after the text, whose rows already each
                    // end in "\n".
                    logWriter.WriteLine(ExtractBuilderAndAddCommand());
                }
            }
            catch (Exception e)
            {
                // Any I/O or other failure on the way, including a full or read-only drive, ends
                // here with the exception text in the log.
                TheTrace.TraceEvent(TraceEventType.Error, 0, "Failed to export unique ID data with {0}", e);
            }
        }

        /// <summary>
        /// Builds the CSV body row by row: first "Console ID," plus the licence console ID plus
        /// ",\n", then each hardware item's GetCsv text appended as returned, then the LAN MAC row.
        /// With console ID 42 the first row is "Console ID,42,\n".
        /// </summary>
        private string ExtractBuilderAndAddCommand()
        {
            var uniqueString = "Console ID," + LicenceDetails.LicenceDetailsListDisplayViewModel.ConsoleId + ",\n";
            // Hardware rows are appended in the order HardwareInformationItems yields them. If it
            // is empty, the file holds just the console ID and MAC rows.
            foreach (var item in HardwareInformation.HardwareInformationItems)
            {
                uniqueString += item.GetCsv();
            }

            uniqueString += SelectDriveAndAddCommand();

            return uniqueString;
        }

        /// <summary>
        /// Static because it reads only the NetworkAdapters singleton. It returns exactly one CSV
        /// row ending in a trailing comma and "\n".
        /// </summary>
        private static string SelectDriveAndAddCommand()
        {
            const string unknown = "Unknown";
            var lanMac = unknown;
            var lanAdapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.Lan);
            // The MAC is used only when a LAN adapter config exists and is AvailableForUse.
            // Otherwise the row reads "LAN Adapter MAC Address,Unknown,\n".
            if (lanAdapter != null && lanAdapter.AvailableForUse)
                lanMac = lanAdapter.MacAddress;
            var uniqueString = "LAN Adapter MAC Address," + lanMac + ",\n";
            return uniqueString;
        }
        #endregion
    }
}
