/*
 * Applies the I/O configuration that fits the console model reported by the SystemModel singleton,
 * as an override of the SystemModelMonitor base method. For each known model it refreshes internal
 * I/O names, sets port-to-host-range associations on the local MADI buffer-card and Blacklight
 * controllers with model-specific flags, copies that model's per-port availability into the
 * internal driver and both controllers, and configures sync card I/O. The three targets are chosen
 * by regularity through RegisterDriveAndClearServer. The class is exported through MEF as an
 * IServerBootstrapComponent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.AudioServer.IO;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class AssistantHelperGroupAttribute : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor because it is marked as the importing constructor.
        /// The InternalIODriver property import is filled in only after the constructor returns, so
        /// it must not be used here.
        /// </summary>
        [ImportingConstructor]
        private AssistantHelperGroupAttribute() 
        { 
          TraceConstruction(); 
        }

        public void TraceConstruction() 
        { this.TraceConstructionExtension(); }

        /// <summary>
        /// Yields exactly three regularities, always in the order Internal, Local, Blacklight. Each
        /// one must have a case in RegisterDriveAndClearServer, or copying availability throws
        /// ArgumentException.
        /// </summary>
        public static IEnumerable<AssignerRegularity> DeployContextAndClearServer
        {
            get
            {
                yield return AssignerRegularity.Internal;
                yield return AssignerRegularity.Local;
                yield return AssignerRegularity.Blacklight;
            }
        }
    
        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Looked up through GetGlobalIOController on every access rather than stored in this
        /// class, as is the Blacklight controller below.
        /// </summary>
        private GlobalMadiBufferCardsController CleanDatabaseAndClearServer { get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); } }
    
        private GlobalMadiOnBlacklightController HideAddinAndClearServer { get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); } }

        protected override void UpdateConfigurationAccordingToModel()
        {
            // Models L100 to L350 use the default RefreshIONames and buffer-card calls and pass
            // withRedundancy: true only to the Blacklight controller. L500 and L500Plus pass true,
            // true to both controllers, and L550 adds a third true for the buffer cards. Only L100
            // configures sync card I/O with false.
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                // When no model is selected, nothing is configured and no availability is copied.
                case Model.None:
                    break;
                case Model.L100:
                    InternalIODriver.RefreshIONames();
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges();
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(withRedundancy: true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    SplitTeltanexAndClearServer(false);
                    break;
                case Model.L200:
                    InternalIODriver.RefreshIONames();
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges();
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(withRedundancy: true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                case Model.L300:
                    InternalIODriver.RefreshIONames();
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges();
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(withRedundancy: true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                case Model.L350:
                    InternalIODriver.RefreshIONames();
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges();
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(withRedundancy: true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                case Model.L500:
                    InternalIODriver.RefreshIONames(true);
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true);
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                case Model.L500Plus:
                    InternalIODriver.RefreshIONames(true);
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true);
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                case Model.L550:
                    InternalIODriver.RefreshIONames(true);
                    CleanDatabaseAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    HideAddinAndClearServer.ConfigureAssociationsBetweenPortsAndHostRanges(true, true);
                    CopyBookmarkAndClearServer(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                    SplitTeltanexAndClearServer(true);
                    break;
                // A model value without a case here throws, so any new model needs its own case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Walks every regularity and writes each of its ports' availability, taken from the
        /// model's IoAvailability, into the target returned for that regularity.
        /// </summary>
        private void CopyBookmarkAndClearServer(IoAvailability handlerCount)
        {
            foreach (var regularity in DeployContextAndClearServer)
            {
                ISetsConnectionStatus<int> backup = RegisterDriveAndClearServer(regularity);
                foreach (var port in regularity.AllRegulars())
                {
                    bool isAvailable = handlerCount.GetAvailability(regularity,port);
                    // The port number is shifted down by one to form the status index, so port 1
                    // is written at index 0 and port 8 at index 7.
                    backup.SetConnectionStatus(port - 1, isAvailable);
                }
            }
        }
        /// <summary>
        /// Passes the flag straight to the SyncCardAdapterManager singleton; the model switch
        /// passes false only for L100.
        /// </summary>
        private static void SplitTeltanexAndClearServer(bool handlerCount)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(handlerCount);
        }
        
        /// <summary>
        /// Maps a regularity to the object that receives its connection statuses: Internal to the
        /// internal driver, Local to the MADI buffer-card controller, and Blacklight to the
        /// Blacklight controller. Any other value throws ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> RegisterDriveAndClearServer(AssignerRegularity handlerCount)
        {
            switch (handlerCount)
            {
                case AssignerRegularity.Internal:
                    return InternalIODriver;
                case AssignerRegularity.Local:
                    return CleanDatabaseAndClearServer;
                case AssignerRegularity.Blacklight:
                    return HideAddinAndClearServer;
                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
