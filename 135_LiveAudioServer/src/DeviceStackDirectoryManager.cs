/*
 * Reconfigures the console's I/O hardware for the current console model, through the base class's
 * UpdateConfigurationAccordingToModel override. Each physical model refreshes internal I/O names
 * and sets port-to-host-range associations on the MADI buffer card and MADI-on-Blacklight
 * controllers. It then pushes that model's I/O availability table into the three connection-status
 * targets and configures the sync cards. The internal I/O driver arrives by MEF property import
 * after construction, and the two card controllers are fetched from the base class on every
 * access. So the update path depends on composition having already set the driver field.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.AudioServer.SystemCapabilities;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.LocalIO;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SyncCardAdapterLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Exported to MEF as a bootstrap component; the private importing constructor leaves creation
    /// to the composition container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class DeviceStackDirectoryManager : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// Backing field for the imported driver; the model switch dereferences it directly, so it
        /// must be set before any model other than Virtual is handled.
        /// </summary>
        private InternalIODriver internalIODriver;

        [ImportingConstructor]
        private DeviceStackDirectoryManager()
        {
            TraceConstruction();
        }

        /// <summary>
        /// Fixed order of the three I/O families that ApplyIOAvailability walks; every value
        /// yielded here must have a case in SearchDockingPane or the walk throws ArgumentException.
        /// </summary>
        public static IEnumerable<AssignerRegularity> DeployComponent
        {
            get
            {
                yield return AssignerRegularity.Locals;
                yield return AssignerRegularity.ConsoleMadis;
                yield return AssignerRegularity.Blacklights;
            }
        }

        [Import]
        private InternalIODriver InternalIODriver
        {
            get { return internalIODriver; }
            set { internalIODriver = value; }
        }

        /// <summary>
        /// Not cached: each read asks the base class again, so a single model update performs
        /// several lookups.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /**
         * <summary>
         * This configures cards according to the model.
         * </summary>
         */
        protected override void UpdateConfigurationAccordingToModel()
        {
            // Virtual configures nothing. L100 to L350 differ only in their availability table and
            // sync redundancy. L500 and L500Plus refresh names with true and reverse the bindings
            // on both controllers. L550 adds the leaf-endpoint option on the buffer cards.
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                case Model.Virtual:
                {
                    break;
                }

                case Model.L100:
                {
                    // Among the physical models, only L100 configures sync cards with
                    // redundancyCapable false.
                    internalIODriver.RefreshIONames(false);
                    // For this group of models the buffer cards associate every range
                    // (onlyUsedRanges false), while the Blacklight controller associates only used
                    // ranges.
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    ConfigureSyncCards(redundancyCapable: false);

                    break;
                }

                case Model.L200:
                {
                    internalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                case Model.L300:
                {
                    internalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                case Model.L350:
                {
                    internalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                case Model.L500:
                {
                    // From L500 on, both controllers restrict to used ranges and reverse the
                    // bindings between ports and host ranges.
                    internalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                case Model.L500Plus:
                {
                    internalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                case Model.L550:
                {
                    internalIODriver.RefreshIONames(true);
                    // Only L550 passes considerLeafControllerEndpointAvailability, and only to the
                    // buffer cards controller, not to the Blacklight one.
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true, considerLeafControllerEndpointAvailability: true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(onlyUsedRanges: true, reverseBindingsBetweenPortsAndHostRanges: true);

                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                    ConfigureSyncCards(redundancyCapable: true);

                    break;
                }

                default:
                {
                    // Any Model value without a case, including one added to the enum later, ends
                    // the update with an exception.
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Takes one availability table and, for each family in DeployComponent order, looks up its
        /// target once and sets the status of every regular number in that family. Status indices
        /// are one below the regular number, so regular 3 sets index 2.
        /// </summary>
        private void ApplyIOAvailability(IoAvailability availability)
        {
            foreach (AssignerRegularity regularity in DeployComponent)
            {
                var controller = SearchDockingPane(regularity);
                foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    // The table is queried per family and regular, so one regular number can be
                    // available in one family and not in another.
                    var available = availability.GetAvailability(regularity, regular);
                    controller.SetConnectionStatus(regular - 1, available);
                }
            }
        }

        /// <summary>
        /// Static because it only forwards to the sync card adapter singleton and touches no
        /// instance state.
        /// </summary>
        private static void ConfigureSyncCards(bool redundancyCapable)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(redundancyCapable);
        }

        /// <summary>
        /// Maps an I/O family to the object that accepts its connection statuses. Locals yields the
        /// imported driver, and the two MADI families yield the base-class controllers; any other
        /// value throws ArgumentException naming the parameter.
        /// </summary>
        public ISetsConnectionStatus<int> SearchDockingPane(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Locals:
                    return InternalIODriver;

                case AssignerRegularity.ConsoleMadis:
                    return MadiBufferCardsController;

                case AssignerRegularity.Blacklights:
                    return MadiOnBlacklightController;

                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
