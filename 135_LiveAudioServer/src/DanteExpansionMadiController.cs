/*
 * Exposes a single Dante Expansion MADI driver as a one-port MADI range controller and keeps three
 * derived states in step with events. The constructor listens to the driver's active and fitted
 * changes. FinishInit then hooks Dante-fitted and interop-mode changes, creates the SRC function,
 * pushes the initial connection, active and sub-host state, and configures the recorder. Each
 * handler recomputes only the states its event can affect. Setting the driver's active flag may
 * raise its IsActiveChanged event, which in turn refreshes the sub-host.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
{
    /// <summary>
    /// This is the <see langword="sealed"/> implementation of the global
    /// MADI controller required by a
    /// Dante Expansion device attached to a LiveAudioServer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(GlobalController))]
    sealed class DanteExpansionMadiController : BulkIOFamilyController
    {
        #region constructors

        /// <summary>
        /// Constructs a new <see cref="DanteExpansionMadiController"/>, given the
        /// specified <see cref="DanteExpansionMadiDriver"/> and <see cref="IProvidesInteropMode"/>.
        /// </summary>
        [ImportingConstructor]
        private DanteExpansionMadiController(DanteExpansionMadiDriver madiDriver,
                                    IProvidesInteropMode interopModeProvider,
                                    DanteExpansionRecorderConfigurator recorderConfigurator,
                                    DanteExpansionSrcFunctionCreator srcFunctionCreator) :
            base(((IProvidesDualDomainMadiResources)madiDriver.MadiResourcesProvider).MadiIoRange)
        {
            // The base constructor gets the MADI I/O range by casting the driver's resources
            // provider to IProvidesDualDomainMadiResources, so a provider of any other type makes
            // construction throw InvalidCastException.
            _interopModeProvider = interopModeProvider;
            _recorderConfigurator = recorderConfigurator;
            _srcFunctionCreator = srcFunctionCreator;

            // The driver is stored before the handlers are attached, because every handler reads
            // it through PortRangeDriver.
            _madiDriver = madiDriver;

            ((Card)madiDriver).IsActiveChanged += OnIsActiveChanged;
            ((HardwareObject)madiDriver).IsFittedChanged += OnIsFittedChanged;
        }

        /// <summary>
        /// The base class is initialised before anything else. The three Update calls push the
        /// starting state, because the subscribed events only report later changes. The recorder is
        /// configured last.
        /// </summary>
        protected override void FinishInit()
        {
            base.FinishInit();

            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;

            _srcFunctionCreator.CreateSrcFunction();

            _interopModeProvider.InteropModeChanged += OnInteropModeChanged;

            // UpdateSubHost runs explicitly after UpdateIsActive so the sub-host is set even when
            // no IsActiveChanged event is raised.
            UpdateConnectionStatus();
            UpdateIsActive();
            UpdateSubHost();

            _recorderConfigurator.ConfigureRecorder();
        }

        private bool IsConnectionAvailable
        {
            get
            {
                // Off a console, whether real or pretended, the connection is always available. On
                // a console it depends on whether Dante is fitted; for example, a console with
                // Dante unfitted gives false.
                return (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
            }
        }

        /// <summary>
        /// The driver stays active while it is fitted, or while in interop mode even if unfitted.
        /// </summary>
        private bool ShouldBeActive => PortRangeDriver.IsFitted || _interopModeProvider.InInteropMode;

        protected override AssignerRegularity Regularity => AssignerRegularity.StandardAndStrictlyAdvisory;

        /// <summary>
        /// One port per range matches the single driver that GetMadiPortRangeDrivers returns.
        /// </summary>
        public override int NumMadiPortsPerRange => 1;

        #endregion

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
            => new[] { _madiDriver };


        /// <summary>
        /// One controller is created per driver, so there is exactly one here.
        /// </summary>
        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
            => madiPortRangeDrivers.Select(i => new MadiPortRangeController(i)).ToArray();


        private MadiPortRangeDriver PortRangeDriver => _madiDriver;

        /// <summary>
        /// The status is Available only when the driver is active and is either off a console or
        /// fitted. For example, an active but unfitted driver on a console gives NotConnected.
        /// </summary>
        private PRIRORA.SolraLor.NetworkStatus SubHostNetworkStatus => (PortRangeDriver.IsActive && ((!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) || PortRangeDriver.IsFitted)) ? PRIRORA.SolraLor.NetworkStatus.Available : PRIRORA.SolraLor.NetworkStatus.NotConnected;

        private void UpdateSubHost()
        {
            SubHost 
                subHost = SubHost;

            subHost.IsConnected = PortRangeDriver.IsActive;
            subHost.NetStatus = SubHostNetworkStatus;
        }

        /// <summary>
        /// Connection index 0 is the range's only port.
        /// </summary>
        private void UpdateConnectionStatus() => SetConnectionStatus(0, IsConnectionAvailable);

        private void UpdateIsActive() => PortRangeDriver.IsActive = ShouldBeActive;

        private void OnDanteIsFittedChanged(object sender, System.EventArgs e) => UpdateConnectionStatus();

        private void OnInteropModeChanged(object sender, System.EventArgs e) => UpdateIsActive();


        /// <summary>
        /// A fitted change affects both ShouldBeActive and SubHostNetworkStatus, so both are
        /// recomputed.
        /// </summary>
        private void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            UpdateIsActive();
            UpdateSubHost();
        }

        private void OnIsActiveChanged(object sender, System.EventArgs e) => UpdateSubHost();

        /// <summary>
        /// The only connection of Dante Expansion MADI to the
        /// IODevice layer.
        /// </summary>
        private readonly DanteExpansionMadiDriver _madiDriver;

        private readonly IProvidesInteropMode _interopModeProvider;

        private readonly DanteExpansionRecorderConfigurator _recorderConfigurator;

        private readonly DanteExpansionSrcFunctionCreator _srcFunctionCreator;
    }
}
