/*
 * Drives the expansion's single MADI port range and keeps its active flag, connection status and
 * sub-host status in step with fitted-hardware and interop-mode changes. The constructor stores
 * its collaborators and subscribes to the driver's IsActive and IsFitted events. FinishInit then
 * subscribes to the Dante fitted and interop mode events, creates the SRC input function, pushes
 * the initial connection, active and sub-host state, configures the recorder and opens the
 * refresher icon. Each handler recomputes its state from the current driver, console and mode
 * values and never reads the event arguments.
 */
namespace LiveAudioServer
{
    using PRIRORA.AudioEngineLib;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(GlobalController))]
    sealed class DanteExpansionBulkIOController : BulkIOFamilyController
    {
        readonly DanteExpansionMadiDriver madiDriver;

        readonly IProvidesInteropMode interopModeProvider;

        readonly DanteRecorderConfigurator recorderConfigurator;

        readonly DanteSrcFunctionRegistrar srcFunctionRegistrar;

        readonly PathAttributeConditionSet expansionRefresher;

        /// <summary>
        /// The base class gets its MadiIoRange through an explicit cast of the driver's resource
        /// provider, so a provider that does not implement IProvidesDualDomainMadiResources throws
        /// InvalidCastException during construction.
        /// </summary>
        [ImportingConstructor]
        DanteExpansionBulkIOController(DanteExpansionMadiDriver madiDriver, IProvidesInteropMode interopModeProvider, DanteRecorderConfigurator recorderConfigurator, DanteSrcFunctionRegistrar srcFunctionRegistrar, PathAttributeConditionSet expansionRefresher) : base(((IProvidesDualDomainMadiResources)madiDriver.MadiResourcesProvider).MadiIoRange)

        {
            this.interopModeProvider = interopModeProvider;
            this.recorderConfigurator = recorderConfigurator;
            this.srcFunctionRegistrar = srcFunctionRegistrar;
            this.expansionRefresher = expansionRefresher;
            this.madiDriver = madiDriver;

            // Only these two driver events are hooked in the constructor; the Dante fitted and
            // interop mode events wait until FinishInit.
            madiDriver.IsActiveChanged += OnIsActiveChanged;
            madiDriver.IsFittedChanged += OnIsFittedChanged;
        }

        protected override void FinishInit()
        {
            base.FinishInit();

            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;

            srcFunctionRegistrar.CreateSrcInFunction();

            interopModeProvider.InteropModeChanged += OnInteropModeChanged;

            // Order matters: UpdateSubHostStatus reads PortRangeDriver.IsActive, so it runs after
            // UpdateIsActive has set that flag.
            UpdateConnectionStatus();
            UpdateIsActive();
            UpdateSubHostStatus();

            recorderConfigurator.ConfigureDanteRecorder();
            expansionRefresher.OpenIcon();
        }

        bool IsConnectionAvailable
        {
            // && binds tighter than ||, so a connection is available when the process is neither
            // on a console nor pretending to be, or whenever Dante is fitted; on a console without
            // Dante fitted the result is false.
            get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted; }
        }

        bool ShouldBeActive
        {
            // Interop mode keeps the range active even when no hardware is fitted.
            get { return PortRangeDriver.IsFitted || interopModeProvider.InInteropMode; }
        }

        protected override AssignerRegularity Regularity => AssignerRegularity.Autumn;
        
        public override int NumMadiPortsPerRange => 1;

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            return new[] { madiDriver };
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            return madiPortRangeDrivers.Select(driver => new MadiPortRangeController(driver)).ToArray();
        }

        MadiPortRangeDriver PortRangeDriver
        {
            get { return madiDriver; }
        }

        NetworkStatus CurrentNetworkStatus
        {
            get
            {
                var isActive = PortRangeDriver.IsActive;

                // On a real or pretended console, Connected also needs the hardware to be fitted;
                // for example, a range that is active only through interop mode but not fitted
                // reports RemoteOffline.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    isActive &= PortRangeDriver.IsFitted;
                }

                return isActive ? NetworkStatus.Connected : NetworkStatus.RemoteOffline;
            }
        }

        void UpdateSubHostStatus()
        {
            var subHost = SubHost;
            subHost.IsConnected = PortRangeDriver.IsActive;
            subHost.NetStatus = CurrentNetworkStatus;
        }

        void UpdateConnectionStatus()
        {
            // Index 0 is used because GetMadiPortRangeDrivers supplies exactly one driver.
            SetConnectionStatus(0, IsConnectionAvailable);
        }

        void UpdateIsActive()
        {
            PortRangeDriver.IsActive = ShouldBeActive;
        }

        void OnDanteIsFittedChanged(object sender, EventArgs e)
        {
            UpdateConnectionStatus();
            expansionRefresher.OpenIcon();
        }

        void OnInteropModeChanged(object sender, EventArgs e)
        {
            // Interop mode only feeds ShouldBeActive, so just the active flag is recomputed here.
            UpdateIsActive();
        }

        void OnIsFittedChanged(object sender, EventArgs e)
        {
            // A fitted change affects both ShouldBeActive and, on a console, CurrentNetworkStatus,
            // so both are refreshed.
            UpdateIsActive();
            UpdateSubHostStatus();
        }

        void OnIsActiveChanged(object sender, EventArgs e)
        {
            UpdateSubHostStatus();
        }
    }
}
