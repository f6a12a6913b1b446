/*
 * Reconfigures the console I/O whenever the base monitor calls
 * UpdateConfigurationAccordingToModel. It reads the current SystemModel and, for each known model,
 * refreshes internal I/O names and sets the port-to-host-range associations on the MADI buffer and
 * Blacklight controllers. It then writes that model's I/O availability table into all three I/O
 * families and switches sync card I/O on or off. BatchBuildVector maps each family in CopyDisk to
 * the object that receives its connection states, so CopyDisk and BatchBuildVector must list the
 * same families.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.AudioServer.SystemCapabilities;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.SolraLor;
    using PRIRORA.LocalIO;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SyncCardAdapterLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof (IServerBootstrapComponent))]
    internal class DomainSettingsConditionSet : SystemModelMonitor, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DomainSettingsConditionSet()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// Yields the three families in a fixed order, and ApplyIOAvailability visits them in that
        /// order. Every value yielded here needs a matching case in BatchBuildVector, or
        /// ApplyIOAvailability throws ArgumentException.
        /// </summary>
        public static IEnumerable<AssignerRegularity> CopyDisk
        {
            get
            {
                yield return AssignerRegularity.InternalIORegularity;
                yield return AssignerRegularity.LocalMadiCardRegularity;
                yield return AssignerRegularity.BlacklightCardRegularity;
            }
        }

        /// <summary>
        /// MEF sets property imports only after the constructor has run, so the constructor must
        /// not use this driver.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// The controller is looked up again through GetGlobalIOController on every access rather
        /// than cached, so each call reflects the controller currently registered.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return this.GetGlobalIOController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return this.GetGlobalIOController<GlobalMadiOnBlacklightController>(); }
        }

        protected override void UpdateConfigurationAccordingToModel()
        {
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                // An unknown model leaves the existing configuration untouched and throws nothing.
                case Model.UnknownModel:
                    break;
                // L100 is the only model that passes false to ConfigureSyncCardIO; every other
                // listed model enables sync card I/O.
                case Model.L100:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    ConfigureSyncCardIO(false);
                    break;
                case Model.L200:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.L300:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.L350:
                    this.InternalIODriver.RefreshIONames(false);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                // From L500 upward, RefreshIONames gets true and both controllers get true as
                // their second flag. L550 alone also passes true as the MADI buffer controller's
                // third flag.
                case Model.L500:
                    this.InternalIODriver.RefreshIONames(true);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.L500Plus:
                    this.InternalIODriver.RefreshIONames(true);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.L550:
                    this.InternalIODriver.RefreshIONames(true);
                    this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                // Any Model value not listed above, for example a newly added enum member, makes
                // the update throw rather than silently skip configuration.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For each family, the target comes from BatchBuildVector and the port numbers from
        /// AssignerRegularityHelper.AllRegulars. Availability is looked up by port number but
        /// written at port - 1, so port 1 is stored at index 0 and port 8 at index 7.
        /// </summary>
        private void ApplyIOAvailability(IoAvailability ioAvailability)
        {
            foreach (AssignerRegularity regularity in CopyDisk)
            {
                ISetsConnectionStatus<int> setsConnectionStatus = this.BatchBuildVector(regularity);
                foreach (int port in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    bool availability = ioAvailability.GetAvailability(regularity, port);
                    setsConnectionStatus.SetConnectionStatus(port - 1, availability);
                }
            }
        }

        /// <summary>
        /// One call sets sync card I/O for every sync card at once, through the shared
        /// SyncCardAdapterManager instance.
        /// </summary>
        private static void ConfigureSyncCardIO(bool enabled)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enabled);
        }

        /// <summary>
        /// Returns the component itself as the receiver of connection states, so each returned
        /// object must implement ISetsConnectionStatus&lt;int&gt;. Any family other than the three
        /// handled here throws ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> BatchBuildVector(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.InternalIORegularity:
                    return this.InternalIODriver;
                case AssignerRegularity.LocalMadiCardRegularity:
                    return this.MadiBufferCardsController;
                case AssignerRegularity.BlacklightCardRegularity:
                    return this.MadiOnBlacklightController;
                default:
                    throw new System.ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
