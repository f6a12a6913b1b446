/*
 * Reconfigures the internal I/O and MADI card controllers to match the current hardware model.
 * When UpdateConfigurationAccordingToModel runs, it reads the model from the SystemModel singleton
 * and, for each known model, refreshes I/O names, sets up port-to-host-range associations on the
 * buffer and Blacklight controllers, and marks every Local, Fx and Blacklight regular as available
 * or not. It then enables or disables sync card I/O. Availability comes from
 * SystemCapabilitiesManager and is written through the connection status setter that
 * GetConnectionStatusSetter picks for each regularity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    class LiveInternalIODriver : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF creates the part through this private importing constructor, which only traces that
        /// construction took place.
        /// </summary>
        [ImportingConstructor]
        private LiveInternalIODriver()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// ApplyIoAvailability walks these three in this order; each one needs a matching case in
        /// GetConnectionStatusSetter or that method throws.
        /// </summary>
        public static IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                yield return AssignerRegularity.Local; 
                yield return AssignerRegularity.Fx;
                yield return AssignerRegularity.Blacklight;
            }
        }

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        /// <summary>
        /// Looked up through GetGlobalIOController on every access, so no controller reference is
        /// kept between calls.
        /// </summary>
        private GlobalMadiBufferCardsController GlobalMadiBufferCardsController
        {
            get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalMadiOnBlacklightController GlobalMadiOnBlacklightController
        {
            get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); }
        }

        protected override void UpdateConfigurationAccordingToModel()
        {
            Model model = Singleton<SystemModel>.Instance.CurrentModel;
            switch (model)
            {
                // An Unknown model returns at once and leaves names, port associations,
                // availability and sync card I/O unchanged.
                case Model.Unknown:
                    return;

                // The two SplitSpace models are the only case that passes false to
                // ConfigureSyncCardIO, so sync card I/O is disabled only for them.
                case Model.SplitSpaceProMuxAudioOverDante:
                case Model.SplitSpaceProMuxAudioOverMadi:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(false);
                    break;

                case Model.Muse64AudioOverMadi:
                case Model.Muse64AudioOverMadiLight:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.Muse32AudioOverMadi:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false,false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, false,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.MuseCompact64AudioOverMadi:
                case Model.MuseCompact64AudioOverMadiLight:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false,false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true,false, false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                case Model.Muse64DviAudioOverMadi:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // AoIP models refresh I/O names with true and pass true, true, false to the buffer
                // cards controller, unlike the MADI-based models, which pass all false.
                case Model.AoipDante:
                case Model.AoipRensavia67ST2110:
                    InternalIODriver.RefreshIONames(true);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // This is the only case that passes true as the third argument to the buffer cards
                // controller.
                case Model.Muse64AudioOverDante:
                case Model.MuseCompact64AudioOverDante:
                    InternalIODriver.RefreshIONames(true);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;

                // The DVI Dante model uses exactly the same settings as Muse64DviAudioOverMadi,
                // including RefreshIONames(false), rather than the other Dante models' settings.
                case Model.Muse64DviAudioOverDante:
                    InternalIODriver.RefreshIONames(false);
                    GlobalMadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false,false, false);
                    GlobalMadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true, true,false);
                    ApplyIoAvailability(model);
                    ConfigureSyncCardIO(true);
                    break;
                // Any model value without a case above throws, so a newly added model must get a
                // case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ApplyIoAvailability(Model model)
        {
            // The availability table is taken for the given model on each call, not cached.
            IoAvailability ioAvailability =
                Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(model);
            // The loop below would dereference a null table, so a model with no capabilities entry
            // is caught by this assertion first.
            PriroraAssert.Assert(ioAvailability !=null, string.Format("Unable to get IoAvailability for Live model {0}.", model));
            foreach (AssignerRegularity regularity in Regularities)
            {
                ISetsConnectionStatus<int> connectionStatusSetter = GetConnectionStatusSetter(regularity);
                // Regular numbers from AllRegulars are treated as 1-based, while the setter is
                // indexed from 0, so regular 1 sets index 0 and regular 8 sets index 7.
                foreach (int i in regularity.AllRegulars())
                {
                    bool statusAvailable = ioAvailability.GetAvailability(regularity, i);
                    connectionStatusSetter.SetConnectionStatus(i - 1, statusAvailable);
                }
            }
        }

        /// <summary>
        /// Applies the same enable flag to all sync cards through the SyncCardAdapterManager
        /// singleton.
        /// </summary>
        private static void ConfigureSyncCardIO(bool enable)
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enable);
        }

        /// <summary>
        /// Local maps to the internal I/O driver, Fx to the MADI buffer cards controller and
        /// Blacklight to the MADI-on-Blacklight controller; any other value throws
        /// ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> GetConnectionStatusSetter(AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.Local:
                    return InternalIODriver;
                case AssignerRegularity.Fx:
                    return GlobalMadiBufferCardsController;
                case AssignerRegularity.Blacklight:
                    return GlobalMadiOnBlacklightController;
                default:
                    throw new ArgumentException(@"Invalid regularity", "regularity");
            }
        }
    }
}
