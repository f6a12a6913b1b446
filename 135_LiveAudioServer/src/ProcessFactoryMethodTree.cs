/*
 * Sets up the I/O to match the current console model. When the base monitor calls
 * UpdateConfigurationAccordingToModel, it reads the model from the SystemModel singleton. For each
 * known model it refreshes the internal I/O names and sets the port-to-host-range links on the
 * local MADI and Blacklight MADI controllers. It then applies that model's port availability and
 * configures sync-card I/O. To apply availability, it walks the three regularities, maps each to
 * its controller through FormatStore, and sets the connection status port by port.
 * InternalIODriver arrives by property import, so it must be set before an update reaches this
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class ProcessFactoryMethodTree : SystemModelMonitor, IServerBootstrapComponent
    {
        #region Constructors

        /// <summary>
        /// MEF can call this private constructor because it is marked for importing. The imported
        /// InternalIODriver property is not yet set here.
        /// </summary>
        [ImportingConstructor]
        private ProcessFactoryMethodTree()
        {
            this.TraceConstruction();
        }

        #endregion

        #region Public Functions

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Yields a new sequence on each enumeration, in a fixed order: internal, local MADI,
        /// Blacklight MADI. These are exactly the cases FormatStore maps, so SetAvailability never
        /// reaches FormatStore's throw.
        /// </summary>
        public static IEnumerable<AssignerRegularity> CleanTextFile
        {
            get
            {
                yield return AssignerRegularity.Internal;
                yield return AssignerRegularity.LocalMadi;
                yield return AssignerRegularity.BlacklightMadi;
            }
        }

        #endregion

        #region Other Non-Public Properties

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Both controllers are looked up through GetGlobalIOController on every access, not
        /// cached.
        /// </summary>
        private GlobalMadiBufferCardsController LocalMadiCardsController =>
            GetGlobalIOController<GlobalMadiBufferCardsController>();

        private GlobalMadiOnBlacklightController MadiOnBlacklightController =>
            GetGlobalIOController<GlobalMadiOnBlacklightController>();

        #endregion

        #region Other Non-Public Functions

        protected override void UpdateConfigurationAccordingToModel()
        {
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                // An unspecified model leaves all I/O configuration as it is.
                case Model.Unspecified:
                    break;
                // Small-console branch: standard I/O names, no extra local MADI links, Blacklight
                // gets only its first flag, and sync-card I/O is set up for a small console.
                case Model.L100:
                    InternalIODriver.RefreshIONames(isFSw: false);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                    ConfigureISCDIO(isLargeConsole: false);
                    break;
                // L200, L300 and L350 match L100 step for step, except that sync-card I/O is set
                // up for a large console.
                case Model.L200:
                    InternalIODriver.RefreshIONames(isFSw: false);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                case Model.L300:
                    InternalIODriver.RefreshIONames(isFSw: false);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                case Model.L350:
                    InternalIODriver.RefreshIONames(isFSw: false);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                // L500 and L500Plus switch to the FSw I/O names and turn on the first two local
                // MADI flags and the second Blacklight flag.
                case Model.L500:
                    InternalIODriver.RefreshIONames(isFSw: true);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                case Model.L500Plus:
                    InternalIODriver.RefreshIONames(isFSw: true);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                // L550 matches L500 but also sets the third local MADI flag; the Blacklight flags
                // are the same as for L500.
                case Model.L550:
                    InternalIODriver.RefreshIONames(isFSw: true);
                    LocalMadiCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    SetAvailability(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                    ConfigureISCDIO(isLargeConsole: true);
                    break;
                // A model value not listed here throws, so a new model must get its own case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each regularity is paired with its controller once. Then every port that
        /// AssignerRegularityHelper lists for it is marked available or not, as the model's table
        /// says.
        /// </summary>
        private void SetAvailability(IoAvailability availability)
        {
            foreach (var regularity in CleanTextFile)
            {
                var controller = FormatStore(regularity);
                foreach (var port in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    var isAvailable = availability.GetAvailability(regularity, port);
                    // Controllers take an index one below the port number: port 1 is set at index
                    // 0.
                    controller.SetConnectionStatus(port - 1, isAvailable);
                }
            }
        }

        /// <summary>
        /// All sync cards get the same console-size setting through the SyncCardAdapterManager
        /// singleton.
        /// </summary>
        private static void ConfigureISCDIO(bool isLargeConsole)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(isLargeConsole);
        }

        /// <summary>
        /// Returns the controller that owns a regularity's ports as its connection-status setter.
        /// The local and Blacklight controllers are looked up again on each call, and any
        /// regularity outside the three listed throws ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> FormatStore(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Internal:
                    return this.InternalIODriver;
                case AssignerRegularity.LocalMadi:
                    return this.LocalMadiCardsController;
                case AssignerRegularity.BlacklightMadi:
                    return this.MadiOnBlacklightController;
                default:
                    throw new ArgumentException("Invalid regularity", nameof(regularity));
            }
        }

        #endregion
    }
}
