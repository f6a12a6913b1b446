/*
 * Controls the single MADI port range of the Dante Expansion driver as a public-regular bulk IO
 * family. It keeps the driver's active flag, the sub-host connection state and the port connection
 * status in step with hardware and interop events. The constructor subscribes to the driver's
 * fitted and active events. FinishInit subscribes to the engine's Dante-fitted event and the
 * interop mode event, sets up the SRC function and the recorder network, and then pushes the
 * initial state. A fitted change recomputes activity and sub-host status, an active change
 * refreshes only the sub-host, and an interop change recomputes activity.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using Card = PRIRORA.IODevice.Card;
using NetworkStatus = PRIRORA.SolraLor.NetworkStatus;

namespace LiveAudioServer
{
    [Export(typeof(GlobalController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkOutlineAttribute : BulkIOFamilyController
    {
        #region Private Fields

        private readonly DanteExpansionMadiDriver mMadiDriver;
        private readonly IProvidesInteropMode mInteropModeProvider;
        private readonly ComponentEditorOutlineAttribute mRecorderConfigurator;
        private readonly WindowFactoryOutlineAttribute mSrcFunctionCreator;

        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private BookmarkOutlineAttribute(DanteExpansionMadiDriver card, IProvidesInteropMode interopModeControl,
            ComponentEditorOutlineAttribute recorderConfigurator,
            WindowFactoryOutlineAttribute srcFunctionCreator) : base(card.MadiResourcesProvider.MadiIoRange)
        {
            mInteropModeProvider = interopModeControl;
            mRecorderConfigurator = recorderConfigurator;
            mSrcFunctionCreator = srcFunctionCreator;
            mMadiDriver = card;
            // The fitted handler calls UpdateIsActive, which reads mInteropModeProvider, so the
            // fields must be assigned before these subscriptions.
            card.IsActiveChanged += OnIsActiveChanged;
            card.IsFittedChanged += OnIsFittedChanged;
        }

        #endregion

        #region Public Methods

        protected override void FinishInit()
        {
            base.FinishInit();
            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;
            mSrcFunctionCreator.ShowNetwork();
            // The subscriptions are made before the Update calls below, so state is pushed once
            // explicitly here and afterwards on each event.
            mInteropModeProvider.InteropModeChanged += OnInteropModeChanged;
            UpdateConnectionStatus();
            // UpdateIsActive runs before UpdateSubHost, so the sub-host reads the driver's active
            // flag after ShouldBeActive has set it.
            UpdateIsActive();
            UpdateSubHost();
            mRecorderConfigurator.ShowNetwork();
        }
        #endregion

        #region Private Properties

        private bool IsDanteConnectionActive
        {
            get
            {
                // The && binds tighter than the ||. Off a console, and not pretending to be on
                // one, the connection is always active. On a console it follows the engine's
                // Dante-fitted flag, so a console with Dante not fitted gives false.
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole ||
                       AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
            }
        }

        private bool ShouldBeActive
        {
            // The driver stays active when the card is fitted, and also in interop mode with no
            // card fitted.
            get { return Driver.IsFitted || mInteropModeProvider.InInteropMode; }
        }

        protected override AssignerRegularity Regularity
        {
            get { return AssignerRegularity.PublicRegular; }
        }

        public override int NumMadiPortsPerRange
        {
            // There is one port per range, matching the single driver returned by
            // GetMadiPortRangeDrivers.
            get { return 1; }
        }

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            return new MadiPortRangeDriver[] { mMadiDriver };
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            // One controller is built per driver, each with a null second argument.
            return madiPortRangeDrivers
                .Select(driver => new MadiPortRangeController(driver, null)).ToArray();
        }

        private MadiPortRangeDriver Driver
        {
            get { return mMadiDriver; }
        }

        private NetworkStatus CurrentNetworkStatus
        {
            get
            {
                bool isConnected = Driver.IsActive;
                // Off a console only IsActive counts. On a console the driver must also be fitted,
                // so an active driver in interop mode without a card is Disconnected there.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    isConnected &= Driver.IsFitted;
                }
                return isConnected ? NetworkStatus.Connected : NetworkStatus.Disconnected;
            }
        }
        #endregion

        #region Private Methods
        private void UpdateSubHost()
        {
            var subHost = SubHost;
            // IsConnected takes the raw active flag, while NetStatus also applies the console
            // fitted check, so on a console the two can differ.
            subHost.IsConnected = Driver.IsActive;
            subHost.NetStatus = CurrentNetworkStatus;
        }

        private void UpdateConnectionStatus()
        {
            // Only connection index 0 is set, since the range has a single MADI port.
            SetConnectionStatus(0, IsDanteConnectionActive);
        }

        private void UpdateIsActive()
        {
            Driver.IsActive = ShouldBeActive;
        }
        
        private void OnDanteIsFittedChanged(object sender, EventArgs e)
        {
            UpdateConnectionStatus();
        }

        private void OnInteropModeChanged(object sender, EventArgs e)
        {
            UpdateIsActive();
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            // Fitted state feeds both ShouldBeActive and CurrentNetworkStatus, so both are
            // refreshed.
            UpdateIsActive();
            UpdateSubHost();
        }

        private void OnIsActiveChanged(object sender, EventArgs e)
        {
            UpdateSubHost();
        }

        #endregion
    }
}
