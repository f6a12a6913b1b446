/*
 * Controls the bulk I/O family for a single Dante-expansion MADI port range. It keeps the driver's
 * active flag, the port's connection status and the sub-host's connection and network status in
 * step with Dante fitting, console mode and interop mode. The constructor hooks the driver's
 * IsActiveChanged and IsFittedChanged events. FinishInit then hooks the Dante-fitted and
 * interop-mode events and runs each Init/Set method once, so state is right before any event
 * arrives. Every handler recomputes from current state rather than from event arguments, so
 * repeated events settle to the same result.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export]
    [Export(typeof(GlobalController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BulkIOController : BulkIOFamilyController {
        private readonly DanteExpansionMadiDriver _madiDriver;
        private readonly IProvidesInteropMode _domainManager;

        #region Init Methods

        [ImportingConstructor]
        private BulkIOController(DanteExpansionMadiDriver madiDriver, IProvidesInteropMode domainManager)
            : base(madiDriver.MadiResourcesProvider.MadiIoRange, SubHostLookup.Instance) {

            // Exists from construction but holds no recorder until FinishInit calls
            // ConfigureDanteExpansionRecorder, so parts that import this controller must cope with
            // that gap.
            DanteExpansionRecorderConfiguration = new DanteExpansionRecorderConfiguration();
            _domainManager = domainManager;
            _madiDriver = madiDriver;

            //DanteIsFitted includes things like firmware loaded. That stuff getting loaded may not be up-to-date until our driver IsActive.
            _madiDriver.IsActiveChanged += MadiPortRangeDriverIsActiveChangedHandler;
            _madiDriver.IsFittedChanged += _DanteManager_IsFittedChanged;
        }

        protected override void FinishInit() {
            base.FinishInit();

            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += DanteManager_StatusChanged;
            _CreateInternalFunctions();

            _domainManager.InteropModeChanged += _DomainManager_DomainChangeRequested;
            InitMadiPortsConnectionState();
            // Sets IsActive before SetSubHostConnectionState reads it. The explicit call that
            // follows keeps the sub-host correct whether or not this assignment raises
            // IsActiveChanged.
            InitMadiChannelsActiveState();
            SetSubHostConnectionState();

            // First() throws if the driver has no ports. The cast yields null if the first port is
            // another driver type, which the assert reports.
            var mainDspCorePrimaryMadiPortDriver = _madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
            PriroraAssert.Assert(mainDspCorePrimaryMadiPortDriver != null, $"{nameof(mainDspCorePrimaryMadiPortDriver)} is null.");
            DanteExpansionRecorderConfiguration.ConfigureDanteExpansionRecorder(mainDspCorePrimaryMadiPortDriver.MadiPortNetDomains);
        }
        #endregion

        #region public Members
        public DanteExpansionRecorderConfiguration DanteExpansionRecorderConfiguration { get; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Off a console, and not pretending to be on one, streams are always provided. On a
        /// console they are provided only once Dante is fitted.
        /// </summary>
        private bool IsProvidingMadiStreams
        {
            get { return !(ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted; }
        }

        /// <summary>
        /// True when the expansion hardware is fitted, and also in interop mode without it.
        /// </summary>
        private bool MadiIsActive {
            get {
                return _madiDriver.IsFitted || _domainManager.InInteropMode;
            }
        }

        protected override AssignerRegularity Regularity {
            get { return AssignerRegularity.PermanentAV; }
        }

        /// <summary>
        /// One port per range, which is why only port index 0 ever has its connection status set.
        /// </summary>
        public override int NumMadiPortsPerRange
        {
            get { return 1; }
        }

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers() {
            return new MadiPortRangeDriver[] { _madiDriver };
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers) {
            return madiPortRangeDrivers.Select(mprd => new MadiPortRangeController(mprd)).ToArray();
        }

        private MadiPortRangeDriver MadiPortRangeDriver {
            get { return _madiDriver; }
        }

        /// <summary>
        /// Up needs the driver to be active, and on a console it must also be fitted. Example:
        /// active but not fitted gives Up off a console and Down on one.
        /// </summary>
        private NetworkStatus InternalNetworkStatus {
            get {
                var isUp = MadiPortRangeDriver.IsActive;
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) { isUp &= MadiPortRangeDriver.IsFitted; }
                if (isUp == false) { return NetworkStatus.Down; }
                return NetworkStatus.Up;
            }
        }
        #endregion Private Properties

        #region Private Methods
        private void _CreateInternalFunctions() {
            var srcIn = new SrcInFunction(new FunctionId(@"SrcIn", Regularity, Regularity.Min()), AudioEngine.Instance.DanteBrooklynSrcController);
        }

        private void SetSubHostConnectionState() {
            var subHost = SubHost;
            subHost.IsConnected = MadiPortRangeDriver.IsActive;
            subHost.NetStatus = InternalNetworkStatus;
        }

        private void InitMadiPortsConnectionState() {
            SetConnectionStatus(0, IsProvidingMadiStreams);
        }

        private void InitMadiChannelsActiveState() {
            MadiPortRangeDriver.IsActive = MadiIsActive;
        }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// Dante fitting only affects the port connection status, through IsProvidingMadiStreams.
        /// </summary>
        private void DanteManager_StatusChanged(object sender, EventArgs eventArgs) {
            InitMadiPortsConnectionState();
        }

        private void _DomainManager_DomainChangeRequested(object sender, EventArgs eventArgs) {
            InitMadiChannelsActiveState();
        }

        /// <summary>
        /// Fitting feeds MadiIsActive, so the active flag is recomputed before the sub-host is
        /// refreshed.
        /// </summary>
        private void _DanteManager_IsFittedChanged(object sender, EventArgs e) {
            InitMadiChannelsActiveState();

            // IsFittedChanged is read in IsConnected so update it in the hardware object
            SetSubHostConnectionState();
        }

        /// <summary>
        /// Keeps the sub-host's IsConnected and NetStatus following the driver's active flag,
        /// whatever changed it.
        /// </summary>
        private void MadiPortRangeDriverIsActiveChangedHandler(object sender, EventArgs e) {
            SetSubHostConnectionState();
        }
        #endregion
    }
}
