/*
 * A global MADI controller for the Dante expansion port range, built on the dual-domain MADI IO
 * range of the driver's resources provider. It keeps the driver active whenever the driver is
 * fitted or interop mode is on. It mirrors the driver's active and fitted states into the
 * sub-host's connection and network status. FinishInit publishes the SRC function and the Dante
 * recorder setup and generates the add-in assembly. It also subscribes to Dante-fitted and interop
 * changes. Each event handler reruns the same setters, so state is recomputed rather than patched.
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
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(GlobalController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class WindowOptionsEditorSerializer : BulkIOFamilyController
    {
        private readonly DanteExpansionMadiDriver madiDriver;
        private readonly IProvidesInteropMode interopModeProvider;
        private readonly MenuItemSiteEditorSerializer danteRecorderPublisher;
        private readonly BookmarkTypeEditorSerializer srcInPublisher;
        private readonly AddinSetEditorSerializer addinSet;

        [ImportingConstructor]
        private WindowOptionsEditorSerializer(DanteExpansionMadiDriver madiDriver, IProvidesInteropMode interopModeProvider, MenuItemSiteEditorSerializer danteRecorderPublisher,
                                              BookmarkTypeEditorSerializer srcInPublisher, AddinSetEditorSerializer addinSet)
            : base(((IProvidesDualDomainMadiResources)madiDriver.MadiResourcesProvider).MadiIoRange)
        {
            this.interopModeProvider = interopModeProvider;
            this.danteRecorderPublisher = danteRecorderPublisher;
            this.srcInPublisher = srcInPublisher;
            this.addinSet = addinSet;
            this.madiDriver = madiDriver;
            // Driver events are hooked here, before FinishInit, so fitted or active changes are
            // handled from construction on.
            madiDriver.IsActiveChanged += OnMadiDriverIsActiveChanged;
            madiDriver.IsFittedChanged += OnMadiDriverIsFittedChanged;
        }

        protected override void FinishInit()
        {
            // Base init runs first. SetConnectionState runs before SetFittedAndActive so that the
            // sub-host reads the updated IsActive.
            base.FinishInit();
            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;
            srcInPublisher.PublishSelection();
            interopModeProvider.InteropModeChanged += OnInteropModeChanged;
            UpdateConnectionStatusAndActiveState();
            SetConnectionState();
            SetFittedAndActive();
            danteRecorderPublisher.PublishSelection();
            addinSet.GenerateAssembly();
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||. Dante counts as available off a console (and not
        /// pretending to be on one), or whenever Dante is fitted. For example, on a console without
        /// Dante fitted it is false.
        /// </summary>
        private bool IsDanteAvailable => !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;

        /// <summary>
        /// For example, an unfitted driver in interop mode should still be active.
        /// </summary>
        private bool ShouldBeActive => MadiDriver.IsFitted || interopModeProvider.InInteropMode;

        protected override AssignerRegularity Regularity => AssignerRegularity.ZeroX;

        public override int NumMadiPortsPerRange => 1;

        /// <summary>
        /// Exactly one port range, the Dante expansion MADI driver, matching one MADI port per
        /// range.
        /// </summary>
        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers() => new MadiPortRangeDriver[] { madiDriver };

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers) =>
            madiPortRangeDrivers.Select(parent => new MadiPortRangeController(parent)).ToArray();

        private MadiPortRangeDriver MadiDriver => madiDriver;

        private NetworkStatus CurrentNetStatus
        {
            get
            {
                var active = MadiDriver.IsActive;

                // On a console, or when pretending, online requires the driver to be both active
                // and fitted. Elsewhere, active alone suffices. For example, active but unfitted
                // on a console gives Offline.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    active &= MadiDriver.IsFitted;
                }

                return !active ? NetworkStatus.Offline : NetworkStatus.Online;
            }
        }

        private void SetFittedAndActive()
        {
            var subHost = SubHost;
            // IsConnected follows IsActive alone, while NetStatus may also require fitting. On a
            // console, an active unfitted driver is therefore connected but offline.
            subHost.IsConnected = MadiDriver.IsActive;
            subHost.NetStatus = CurrentNetStatus;
        }

        private void UpdateConnectionStatusAndActiveState()
        {
            // Only instance 0 is updated.
            SetConnectionStatus(instance: 0, IsDanteAvailable);
        }

        private void SetConnectionState()
        {
            MadiDriver.IsActive = ShouldBeActive;
        }

        private void OnDanteIsFittedChanged(object sender, EventArgs e)
        {
            UpdateConnectionStatusAndActiveState();

            // The add-in assembly is regenerated on every Dante fitted change, as well as once in
            // FinishInit.
            addinSet.GenerateAssembly();
        }

        private void OnInteropModeChanged(object sender, EventArgs e)
        {
            SetConnectionState();
        }

        private void OnMadiDriverIsFittedChanged(object sender, EventArgs e)
        {
            // Fitting can change ShouldBeActive, so the active state is set first. The sub-host is
            // then refreshed, because its NetStatus depends on fitting as well.
            SetConnectionState();
            SetFittedAndActive();
        }

        private void OnMadiDriverIsActiveChanged(object sender, EventArgs e)
        {
            // A change in active state alters both IsConnected and NetStatus, but not whether the
            // driver should be active.
            SetFittedAndActive();
        }
    }
}
