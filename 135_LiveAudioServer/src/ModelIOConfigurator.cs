/*
 * Reconfigures I/O whenever the base class calls UpdateConfigurationAccordingToModel for the
 * current system model. For each known model it refreshes internal I/O names, sets how MADI and
 * Blacklight ports associate with host ranges, marks each I/O position as connected or not from
 * that model's availability table, and enables or disables sync card I/O. Availability is applied
 * per regularity: Regularities lists three kinds, GetConnectionStatusSetter maps each kind to the
 * component that owns it, and every regular of that kind is written by position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    internal class ModelIOConfigurator : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF calls this private constructor; InternalIODriver is a property import, so it is
        /// still unset while TraceConstruction runs.
        /// </summary>
        [ImportingConstructor]
        private ModelIOConfigurator()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// Fixed order of three regularities; ApplyIOAvailability walks them in this order, and
        /// GetConnectionStatusSetter handles exactly these three.
        /// </summary>
        public static IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                yield return AssignerRegularity.Internal;
                yield return AssignerRegularity.LocalisedMadi;
                yield return AssignerRegularity.BlacklightOverMadi;
            }
        }

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Looked up through the base class on every access, so each switch case fetches the
        /// controller again.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return GetGlobalIOController<GlobalMadiBufferCardsController>();
            }
        }

        private GlobalMadiOnBlacklightController BlacklightController
        {
            get
            {
                return GetGlobalIOController<GlobalMadiOnBlacklightController>();
            }
        }

        protected override void UpdateConfigurationAccordingToModel()
        {
            
            // The known models differ only in their arguments and their availability table: the
            // first model after the unknown case is the only one that disables sync card I/O, the
            // last three pass true to RefreshIONames and true as the second association flag, and
            // only the last one also passes true as the third MADI flag.
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                // An unknown model leaves the current I/O configuration as it is instead of
                // throwing.
                case Model.SystemModelUnknown:
                    break;
                // Every case runs the same steps in the same order: names, port associations for
                // both controllers, availability, then sync card I/O.
                case Model.TempestL100Model:
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    ConfigureSyncCardIO(false);
                    break;
                case Model.TempestL200Model:
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.TempestL300Model:
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.TempestL350Model:
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.TempestL500Model:
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.TempestL500PlusModel:
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                case Model.TempestL550Model:
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                    ConfigureSyncCardIO(true);
                    break;
                // Any model value not listed above throws, so each new model value needs its own
                // case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// For example, the table's answer for LocalisedMadi regular 1 is written to position 0 of
        /// the MADI buffer cards controller.
        /// </summary>
        private void ApplyIOAvailability(IoAvailability availability)
        {
            foreach (AssignerRegularity regularity in Regularities)
            {
                ISetsConnectionStatus<int> statusSetter = GetConnectionStatusSetter(regularity);
                foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    bool available = availability.GetAvailability(regularity, regular);
                    // Regulars are passed minus one, so the setter receives positions counted from
                    // zero.
                    statusSetter.SetConnectionStatus(regular - 1, available);
                }
            }
        }

        /// <summary>
        /// Applies one flag to all sync card I/O through the SyncCardAdapterManager singleton.
        /// </summary>
        private static void ConfigureSyncCardIO(bool enabled)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enabled);
        }

        /// <summary>
        /// Returns the component that owns the given regularity; any value other than the three
        /// handled here throws ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> GetConnectionStatusSetter(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Internal:
                    return InternalIODriver;
                case AssignerRegularity.LocalisedMadi:
                    return MadiBufferCardsController;
                case AssignerRegularity.BlacklightOverMadi:
                    return BlacklightController;
                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
