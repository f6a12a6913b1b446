/*
 * Reconfigures the I/O layer for the detected console model whenever the SystemModelMonitor base
 * asks for it. For a known model it refreshes internal I/O names and sets the MADI and Blacklight
 * port-to-host-range associations. It then marks every I/O number as connected or not from that
 * model's availability table and switches sync card I/O on or off. ApplyIOAvailability walks the
 * three I/O kinds. For each kind, AddServerAndClonePane maps it to the component that records
 * connection status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.LocalIO;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    class MenuActivityService : SystemModelMonitor, IServerBootstrapComponent
    {
        [Import]
        private InternalIODriver InternalIODriver;

        /// <summary>
        /// Both controllers are fetched from the base class on every access.
        /// </summary>
        GlobalMadiBufferCardsController MadiController { get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); } }
        private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController BlacklightController { get { return GetGlobalIOController<PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController>(); } }

        protected override void UpdateConfigurationAccordingToModel()
        {
            // L100 is the only model that turns sync card I/O off. L500 and L500Plus are the only
            // models that refresh names with true and incorporate DSP cards consistently.
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                case Model.Unknown:
                    // With an unknown model nothing is changed, so the previous configuration
                    // remains until a real model is reported.
                    return;
                
                case Model.L100:
                    InternalIODriver.RefreshIONames(false);

                    MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    ConfigureSyncCardIO(false);
                    break;

                case Model.L200:
                    InternalIODriver.RefreshIONames(false);

                    MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.L300:
                    InternalIODriver.RefreshIONames(false);

                    MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: false);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.L500:
                    InternalIODriver.RefreshIONames(true);

                    MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: true);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.L500Plus:
                    InternalIODriver.RefreshIONames(true);

                    MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: true);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(incorporateDspCardsConsistently: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    ConfigureSyncCardIO(true);
                    break;

                default:
                    // Any model value not listed above throws rather than leaving the I/O
                    // half-configured.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A fixed order of Internal, Madi, then Blacklight. Each enumeration produces a fresh
        /// sequence of these three values.
        /// </summary>
        public static IEnumerable<AssignerRegularity> UpdateDomainAndClonePane { get { yield return AssignerRegularity.Internal; yield return AssignerRegularity.Madi; yield return AssignerRegularity.Blacklight; } }

        private void ApplyIOAvailability(IoAvailability availability)
        {
            foreach (AssignerRegularity regularity in UpdateDomainAndClonePane)
            {
                // The target component is resolved once per kind and then reused for all of that
                // kind's I/O numbers.
                var connectionStatus = AddServerAndClonePane(regularity);
                foreach (int ioNumber in regularity.AllRegulars())
                {
                    bool available = availability.GetAvailability(regularity, ioNumber);
                    // Availability is looked up by the I/O number, but the status is set by number
                    // minus one. For example, I/O 1 sets index 0 and I/O 8 sets index 7.
                    connectionStatus.SetConnectionStatus(ioNumber - 1, available);
                }
            }
        }

        private static void ConfigureSyncCardIO(bool ioActive)
        {
            // Applies the same on/off setting to all sync cards through the shared manager.
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(ioActive: ioActive);
        }

        /// <summary>
        /// Maps each I/O kind to its status setter. Any value other than these three throws an
        /// ArgumentException naming the parameter.
        /// </summary>
        public ISetsConnectionStatus<int> AddServerAndClonePane(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Internal:
                    return InternalIODriver;

                case AssignerRegularity.Madi:
                    return MadiController;

                case AssignerRegularity.Blacklight:
                    return BlacklightController;

                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
