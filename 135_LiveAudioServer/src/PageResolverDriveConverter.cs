/*
 * A bootstrap component that reconfigures IO for the current system model whenever the
 * system-model monitor base calls its update override. For each known model it refreshes internal
 * IO names and sets port-to-host-range associations on both MADI controllers. It then applies that
 * model's IO availability to the regularities listed by NavigateDisk and enables or disables
 * sync-card IO. RebuildView maps a regularity to the object that receives its connection status.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.AudioServer.SystemCapabilities;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SyncCardAdapterLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    internal class PageResolverDriveConverter : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// Gives console, MADI card and Blacklight card, in that order. Every value must be one
        /// that RebuildView accepts, or ApplyIoAvailability throws ArgumentException.
        /// </summary>
        public static IEnumerable<AssignerRegularity> NavigateDisk
        {
            get
            {
                yield return AssignerRegularity.ConsoleIo;
                yield return AssignerRegularity.MadiCardIo;
                yield return AssignerRegularity.BlacklightCardIo;
            }
        }

        /// <summary>
        /// Set by composition after construction, so it stays null until then and cannot be used in
        /// the constructor.
        /// </summary>
        [Import]
        private PRIRORA.LocalIO.InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Both controller properties look up the controller through the base class on every access
        /// instead of caching it.
        /// </summary>
        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                return this.GetGlobalIOController<GlobalMadiOnBlacklightController>();
            }
        }

        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return this.GetGlobalIOController<GlobalMadiBufferCardsController>();
            }
        }
        [ImportingConstructor]
        PageResolverDriveConverter()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// An Undefined model changes nothing, while a model missing from the switch throws. The
        /// three boolean flags are passed unchanged to each controller.
        /// </summary>
        protected override void UpdateConfigurationAccordingToModel()
        {
            var model = Singleton<SystemModel>.Instance.CurrentModel;

            switch (model)
            {
                case (Model.Undefined):
                    break;

                // These two Live 7 models are the only ones that disable sync-card IO.
                case Model.Live7Client:
                case Model.Live7Backup:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(false);
                    break;

                // The 2RU Live 7 models match the models above except that sync-card IO is
                // enabled.
                case Model.Live7Client2RU:
                case Model.Live7Backup2RU:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.Live9Client:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.Live9ClientMadi:
                case Model.Live9BackupMadi:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // Differs from the client models only in setting the second flag on the
                // MADI-on-Blacklight controller.
                case Model.SSLNVerter:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // The NLog models refresh names with true and also set the first two flags on the
                // MADI buffer-card controller.
                case Model.Live7NLog:
                case Model.Live9NLog:
                    this.InternalIODriver.RefreshIONames(true);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // The Gecko models are the only ones that set all three flags on the MADI
                // buffer-card controller.
                case Model.Gecko:
                case Model.GeckoUltra:
                    this.InternalIODriver.RefreshIONames(true);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;
                // Uses the same settings as the SSLNVerter case.
                case Model.Gecko2Client:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                default:
                    // Adding a Model value needs a new case here, or updating for that model
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Availability comes from the capabilities manager for the given model, and an assertion
        /// checks that it is not null. For each regularity, every regular is looked up and its
        /// status is written to that regularity's status owner.
        /// </summary>
        private void ApplyIoAvailability(Model model)
        {
            var ioAvailability = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(model);
            PriroraAssert.Assert(ioAvailability != null, string.Format("Unable to get IoAvailability for Live model {0}.", model));
            foreach (var regularity in NavigateDisk)
            {
                var setConnectionStatus = this.RebuildView(regularity);
                foreach (var num in regularity.AllRegulars())
                {
                    var availability = ioAvailability.GetAvailability(regularity, num);
                    // Regulars are 1-based while status slots are 0-based, so regular 1 is written
                    // to slot 0.
                    setConnectionStatus.SetConnectionStatus(num - 1, availability);
                }
            }
        }

        /// <summary>
        /// One call switches sync-card IO for all sync cards together.
        /// </summary>
        private static void ConfigureSyncCardIO(bool enable)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enable);
        }

        /// <summary>
        /// Console IO maps to the internal IO driver, MADI card IO to the buffer-card controller
        /// and Blacklight card IO to the MADI-on-Blacklight controller. Any other regularity throws
        /// ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> RebuildView(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.ConsoleIo:
                    return this.InternalIODriver;
                case AssignerRegularity.MadiCardIo:
                    return this.MadiBufferCardsController;
                case AssignerRegularity.BlacklightCardIo:
                    return this.MadiOnBlacklightController;

                default:
                    throw new ArgumentException(@"Invalid regularity", "regularity");
            }
        }
    }
}
