/*
 * Sets the live-to-broadcast compatibility flag of every primary port driver to the base class's
 * ClearAction value. It is exported through MEF as a shared bootstrap component and registers a
 * callback with the port drivers manager. When the manager reports its drivers built, the callback
 * subscribes to device-type changes on each primary port and pushes the flag. A later device-type
 * change calls the base InsertPath, and ExtractComponent pushes the flag again after the base
 * work. Ports are looked up again from the manager on every pass, so each pass covers the primary
 * drivers the manager holds at that moment.
 */
namespace LiveAudioServer
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Ensures all BL-36 ports are in Live-To-Broadcast compatibility mode.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PaneDesignerActivityQueue : DialogSerializerActivityQueue, IServerBootstrapComponent
    {
        //--------------------------------------------------------------
        #region Fields
        //--------------------------------------------------------------
        private readonly BlacklightPortDriversManager    blacklightPortDriversManager;
        //--------------------------------------------------------------
        #endregion  // End of Fields region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Constructors
        //--------------------------------------------------------------
        [ImportingConstructor]
        private PaneDesignerActivityQueue(BlacklightPortDriversManager    blPortDriversManager,
            GlobalMadiOnBlacklightController globalMadiOnBlacklightController)
            : base(globalMadiOnBlacklightController)
        {
            // Traced before any field is set, so the trace marks entry into construction.
            TraceConstruction();

            blacklightPortDriversManager = blPortDriversManager;
            // Port drivers may not exist yet, so subscriptions and the first flag update wait for
            // this callback.
            blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(BlacklightPortDriversManagerOnPortDriversBuiltHandler);
        }
        #endregion  // End of Constructors region
        //--------------------------------------------------------------
        

        //--------------------------------------------------------------
        #region IServerBootstrapComponent implementation
        //--------------------------------------------------------------
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
        //--------------------------------------------------------------
        #endregion  // End of IServerBootstrapComponent implementation
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Callbacks
        //--------------------------------------------------------------
        private void BlacklightPortDriversManagerOnPortDriversBuiltHandler(object sender, EventArgs e)
        {
            // Each primary port is subscribed once, here, so device-type changes on it reach
            // InsertPath.
            foreach (var blacklightPort in PrimaryBlacklightPorts)
            {
                PriroraAssert.Assert(blacklightPort != null, "primaryBlacklightPort != null");
                blacklightPort.DetectedDeviceTypeChanged += PrimaryBlacklightPortDetectedDeviceTypeChangedHandler;
            }

            // Pushes the flag as soon as the drivers exist, without waiting for ExtractComponent.
            UpdateCompatibilityMode();
        }

        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryBlacklightPorts
        {
            // OfType keeps only primary port drivers; other driver kinds in the manager's list are
            // skipped.
            get { return blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
        }

        private void PrimaryBlacklightPortDetectedDeviceTypeChangedHandler(object sender, EventArgs e)
        {
            InsertPath();
        }
        //--------------------------------------------------------------
        #endregion  // End of Callbacks region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Overrides
        //--------------------------------------------------------------
        public override void ExtractComponent()
        {
            // Base work runs first so that the flag is pushed only after ExtractComponent has
            // finished in the base class.
            base.ExtractComponent();
            UpdateCompatibilityMode();
        }
        //--------------------------------------------------------------
        #endregion  // End of Overrides region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Methods
        //--------------------------------------------------------------
        private void UpdateCompatibilityMode()
        {
            // A null driver list means there is no Blacklight system, and nothing is changed.
            if (blacklightPortDriversManager.AllBlacklightPortDrivers == null)    // Not part of the Blacklight system.
            {
                return;
            }

            foreach (var blacklightPort in PrimaryBlacklightPorts)
            {
                // Every primary port gets the same value taken from ClearAction at the time of the
                // call.
                blacklightPort.IsInLiveToBroadcastCompatibilityMode = ClearAction;
            }
        }
        //--------------------------------------------------------------
        #endregion  // End of Methods
        //--------------------------------------------------------------


    }   // End of class PaneDesignerActivityQueue

}   // End of namespace LiveAudioServer
