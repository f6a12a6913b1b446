/*
 * Exported as the shared GlobalController for the expansion MADI family, built on the expansion
 * driver's MADI IO range. Three rules are kept in step. Connection status follows whether the host
 * runs on a console and whether the audio engine's push handler reports hardware fitted.
 * Driver.IsActive follows the expansion driver's IsFitted or interop mode. The sub-host's
 * connected flag and network status follow IsActive and IsFitted. Driver events are wired in the
 * constructor, while the audio-engine and interop events are wired only in FinishInit, which also
 * applies the initial state and attaches the recorder, SRC function and channel-count restriction.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Exports IO controller
    /// </summary>
    [Export(typeof(GlobalController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NodeHelperGroupAttribute : BulkIOFamilyController
    {
        #region Members

        private readonly DanteExpansionMadiDriver danteExpansionMadiDriver;
        private readonly IProvidesInteropMode interopParameters;
        private readonly StoreStackGroupAttribute danteExpansionRecorderConfigurer;

        private readonly EditorTypeGroupAttribute srcRateConfigurator;

        private readonly TemplateSiteGroupAttribute channelCountRestrictor;

        #endregion

        #region Construction & Destruction

        [ImportingConstructor]
        private NodeHelperGroupAttribute(
            DanteExpansionMadiDriver danteExpansionMadiDriver,
            IProvidesInteropMode interopParameters,
            StoreStackGroupAttribute danteExpansionRecorderConfigurer,
            EditorTypeGroupAttribute srcRateConfigurator,
            TemplateSiteGroupAttribute channelCountRestrictor)
            : base(danteExpansionMadiDriver.MadiResourcesProvider.MadiIoRange)
        {
            this.interopParameters = interopParameters;
            this.danteExpansionRecorderConfigurer = danteExpansionRecorderConfigurer;
            this.srcRateConfigurator = srcRateConfigurator;
            this.channelCountRestrictor = channelCountRestrictor;
            this.danteExpansionMadiDriver = danteExpansionMadiDriver;
            this.danteExpansionMadiDriver.IsActiveChanged += OnDanteExpansionIsActiveChanged;
            this.danteExpansionMadiDriver.IsFittedChanged += OnDanteExpansionIsFittedChanged;
        }

        /// <summary>
        /// Base initialisation runs first, and UpdatePresence runs before UpdateSubHostStatus so
        /// the sub-host sees the IsActive value just set.
        /// </summary>
        protected override void FinishInit()
        {
            base.FinishInit();
            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;
            srcRateConfigurator.AttachConnection();
            interopParameters.InteropModeChanged += OnInteropParametersInteropModeChanged;
            UpdateSetConnectionStatus();
            UpdatePresence();
            UpdateSubHostStatus();
            // The recorder configuration reads the driver's first MADI port, so that port driver
            // must already be registered when this runs.
            danteExpansionRecorderConfigurer.AttachConnection();
            channelCountRestrictor.AddSelection();
        }
        #endregion

        #region Properties

        private bool ShouldBeConnected
        {
            get
            {
                // Because && binds tighter than ||, off a console (and not pretending) the result
                // is always true, and on a console it equals DanteIsFitted. For example, on a
                // console with nothing fitted the result is false.
                return
                    !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole ||
                    AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
            }
        }

        private bool ShouldBeActive
        {
            get
            {
                // Interop mode keeps the driver active even without fitted hardware.
                return 
                    danteExpansionMadiDriver.IsFitted || 
                    interopParameters.InInteropMode;
            }
        }

        protected override AssignerRegularity Regularity { get { return AssignerRegularity.DualDomainMadiMainSource; } }

        public override int NumMadiPortsPerRange { get { return 1; } }
        #endregion

        #region Overrides

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            // The family has exactly one range driver, the expansion driver, so range index 0 used
            // in UpdateSetConnectionStatus refers to it.
            return new MadiPortRangeDriver[] {danteExpansionMadiDriver};
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            return madiPortRangeDrivers.Select(rangeDriver => new MadiPortRangeController(rangeDriver)).ToArray();
        }
        #endregion

        #region Update

        private MadiPortRangeDriver Driver
        {
            get { return danteExpansionMadiDriver; }
        }

        private NetworkStatus NetworkStatus
        {
            get
            {
                // On a console, a driver that is active but not fitted still counts as offline,
                // while off a console IsActive alone decides. For example, interop mode with no
                // hardware on a console makes the driver active but gives Offline.
                bool isActive = Driver.IsActive;
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    isActive &= Driver.IsFitted;
                }
                if (!isActive)
                {
                    return NetworkStatus.Offline;
                }
                return NetworkStatus.Online;
            }
        }

        private void UpdateSubHostStatus()
        {
            var subHost = SubHost;
            // IsConnected uses IsActive alone while NetStatus also applies the console fitted
            // check, so on a console the two can disagree.
            subHost.IsConnected = Driver.IsActive;
            subHost.NetStatus = NetworkStatus;
        }

        private void UpdateSetConnectionStatus()
        {
            SetConnectionStatus(0, ShouldBeConnected);
        }

        private void UpdatePresence()
        {
            Driver.IsActive = ShouldBeActive;
        }

        private void OnDanteIsFittedChanged(object sender, EventArgs e)
        {
            UpdateSetConnectionStatus();
            // The channel-count restriction depends on the push handler's sample rate, so it is
            // reapplied on this event too.
            channelCountRestrictor.AddSelection();
        }

        private void OnInteropParametersInteropModeChanged(object sender, EventArgs e)
        {
            UpdatePresence();
        }

        private void OnDanteExpansionIsFittedChanged(object sender, EventArgs e)
        {
            // IsFitted feeds both ShouldBeActive and the console branch of NetworkStatus, so both
            // updates are needed.
            UpdatePresence();
            UpdateSubHostStatus();
        }

        #endregion
        
        private void OnDanteExpansionIsActiveChanged(object sender, EventArgs e)
        {
            UpdateSubHostStatus();
        }
    }
}
