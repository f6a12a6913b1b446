/*
 * Keeps each primary port driver's live-to-broadcast compatibility flag equal to RemoveBookmark.
 * Once the port drivers are built, it subscribes to every primary driver's
 * DetectedDeviceTypeChanged event, which triggers JoinAspect, and then applies the flag. Each
 * PublishConnection applies the flag again after the base publish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IServerBootstrapComponent ) )]
    internal class LiveToBroadcastCompatibilityModeController : DockingPaneStreamDatabaseEditor, IServerBootstrapComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        [ImportingConstructor]
        private LiveToBroadcastCompatibilityModeController
        (
            BlacklightPortDriversManager portDriversManager
            , GlobalMadiOnBlacklightController madiController
        )
            : base( madiController )
        {
            TraceConstruction();

            this.portDriversManager = portDriversManager;

            // OnPortDriversBuilt attaches the device-type handlers, so they exist only for the
            // primary drivers present when it runs.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall( OnPortDriversBuilt );
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        private void OnPortDriversBuilt( object sender, EventArgs e )
        {
            foreach( var primaryBlacklightPort in PrimaryPortDrivers )
            {
                PriroraAssert.Assert( primaryBlacklightPort != null, "primaryBlacklightPort != null" );
                primaryBlacklightPort.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            }

            UpdateCompatibilityMode();
        }

        /// <summary>
        /// Filters all port drivers down to the primary ones and is re-evaluated on each
        /// enumeration.
        /// </summary>
        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers => portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();

        private void OnDetectedDeviceTypeChanged( object sender, EventArgs e )
        {
            JoinAspect();
        }

        public override void PublishConnection()
        {
            base.PublishConnection();
            // Ordered after the base publish, so every publish ends by copying RemoveBookmark onto
            // the primary drivers.
            UpdateCompatibilityMode();
        }

        private void UpdateCompatibilityMode()
        {
            // Does nothing while the driver collection is null, which lets PublishConnection run
            // before the drivers exist.
            if( portDriversManager.AllBlacklightPortDrivers != null )
            {
                foreach( var primaryBlacklightPort in PrimaryPortDrivers )
                {
                    primaryBlacklightPort.IsInLiveToBroadcastCompatibilityMode = RemoveBookmark;
                }
            }
        }
    }
}
