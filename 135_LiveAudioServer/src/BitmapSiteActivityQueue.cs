using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Manifest;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Configures the Live IO (internal IO, MADI cards and Blacklight cards) and sync card IO according to the current system model.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class BitmapSiteActivityQueue : SystemModelMonitor, IServerBootstrapComponent
    {
        /// <summary>
        /// Internal IO, such as Rehearse Mode.
        /// </summary>
        private InternalIODriver internalIODriver;

        [ImportingConstructor]
        private BitmapSiteActivityQueue( )
        {
            TraceConstruction( );
        }

        /// <summary>
        /// Used for tracing the construction of this component.
        /// </summary>
        public void TraceConstruction( )
        {
            this.TraceConstructionExtension( );
        }

        /// <summary>
        /// The regularity that are not dependent on model, used for configuration.
        /// </summary>
        public static IEnumerable<AssignerRegularity> CleanStub
        {
            get
            {
                yield return AssignerRegularity.InternalIO;
                yield return AssignerRegularity.PerMadiCard;
                yield return AssignerRegularity.PerBlacklightCard;
            }
        }

        /// <summary>
        /// MEF imported value.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver
        {
            get { return internalIODriver; }
            set { internalIODriver = value; }
        }

        /// <summary>
        /// Gets the <see cref="GlobalMadiBufferCardsController"/>.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            // The controller is fetched again on every access and is not cached in this class.
            get { return GetGlobalIOController<GlobalMadiBufferCardsController>( ); }
        }

        /// <summary>
        /// Gets the <see cref="PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController"/>.
        /// </summary>
        private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return GetGlobalIOController<PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController>( ); }
        }

        /// <summary>
        /// Configures the IO on every model change.
        /// </summary>
        protected override void UpdateConfigurationAccordingToModel( )
        {
            // 1. It's easier to read in the fully qualified namespace. This way we can see what namespaces are used on each line.
            // 2. We will also get warnings if a namespace completely changes.
            var model = PRIRORA.UtilsLib.Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemModel>.Instance.CurrentModel;
            // Any model not listed below, including one added later, reaches the default case and
            // throws, so each new model needs its own case here.
            switch (model)
            {
                case PRIRORA.NetworkTypes.Model.None:
                    // Noting to do.
                    break;
                // Every supported model follows the same order: refresh internal IO names, set the
                // MADI buffer card and Blacklight port/host range associations, apply IO
                // availability, then configure sync card IO.
                case Model.Live3:
                case Model.Live3_Tandem:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, false, false );
                    // Availability is applied after the associations are configured, so connection
                    // status is set on controllers whose port ranges are already in place.
                    ApplyIoAvailability( model );
                    // Live3 and Live3_Tandem are the only models that pass false here; every other
                    // listed model passes true.
                    ConfigureSyncCardIo( false );
                    break;
                case Model.Live2:
                case Model.Live2_Tandem:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, false, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.Live2A:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, false, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.Live1A:
                case Model.Live1A_Tandem:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, false, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.D64:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    // D64 differs from Live2, Live2A and Live1A only in the second Blacklight
                    // flag.
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.Live1:
                case Model.Live3A:
                    // Live1 and Live3A pass true to RefreshIONames and to the first two MADI
                    // buffer card flags, unlike the Live2, Live1A, D64 and LiveRac groups.
                    InternalIODriver.RefreshIONames( true );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.Live3B:
                case Model.Live3A_Tandem:
                    InternalIODriver.RefreshIONames( true );
                    // Live3B and Live3A_Tandem are the only models that set the third MADI buffer
                    // card flag.
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, true );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                case Model.LiveRac:
                    InternalIODriver.RefreshIONames( false );
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges( false, false, false );
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges( true, true, false );
                    ApplyIoAvailability( model );
                    ConfigureSyncCardIo( true );
                    break;
                default:
                    throw new ArgumentOutOfRangeException( );
            }
        }

        /// <summary>
        /// Sets the connection status of every regular of the model independent regularities according to the IO availability of the model.
        /// </summary>
        /// <param name="model">Model type.</param>
        private void ApplyIoAvailability( Model model )
        {
            var ioAvailability = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability( model );
            // The assert does not return early, so a null availability still reaches
            // GetAvailability in the loop below.
            PriroraAssert.Assert( ioAvailability != null, string.Format( "Unable to get IoAvailability for Live model {0}.", model ) );

            // Only the three regularities from CleanStub are visited, and each of them is handled
            // by QuoteImage, so its default case is never hit from here.
            foreach (var regularity in CleanStub)
            {
                var controller = QuoteImage( regularity );
                foreach ( var regular in regularity.AllRegulars( ) )
                {
                    var available = ioAvailability.GetAvailability( regularity, regular );
                    // Regulars are one-based and SetConnectionStatus takes a zero-based index; for
                    // example, regular 1 sets entry 0.
                    controller.SetConnectionStatus( regular - 1, available );
                }
            }
        }

        /// <summary>
        /// Configures the IO if the model has Sync Card/s.
        /// </summary>
        /// <param name="configure">The sync card IO configuration flag.</param>
        private static void ConfigureSyncCardIo( bool configure )
        {
            Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO( configure );
        }

        /// <summary>
        /// Specifies the controller based on the regularity type.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <returns>The connection status.</returns>
        /// <exception cref="ArgumentException">Thrown if invalid regularity.</exception>
        public ISetsConnectionStatus<int> QuoteImage(AssignerRegularity regularity)
        {
            // Only InternalIO, PerMadiCard and PerBlacklightCard map to a controller; any other
            // regularity throws ArgumentException.
            switch ( regularity )
            {
                case AssignerRegularity.InternalIO:
                    return InternalIODriver;
                case AssignerRegularity.PerMadiCard:
                    return MadiBufferCardsController;
                case AssignerRegularity.PerBlacklightCard:
                    return MadiOnBlacklightController;
                default:
                    throw new ArgumentException( "Invalid regularity", "regularity" );
            }
        }
    }
}
