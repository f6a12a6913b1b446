/*
 * Shared bootstrap component that copies the inherited DisposeStore value into the
 * live-to-broadcast compatibility flag of each primary Blacklight port driver. When the port
 * drivers manager runs OnPortDriversBuilt, the component subscribes to each primary driver's
 * device-type changes, which call LoadPartition, and then pushes the flag. RemoveSymbol pushes the
 * flag again after the base method runs. The constructor only registers the handler, so nothing
 * reaches the drivers until the manager invokes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class BlacklightLiveToBroadcastModeController : SymbolLoaderOutlineAttribute, IServerBootstrapComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        [ImportingConstructor]
        private BlacklightLiveToBroadcastModeController(BlacklightPortDriversManager portDriversManager,
            PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController madiController)
            : base(madiController)
        {
            this.TraceConstruction();

            this.portDriversManager = portDriversManager;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
        }
        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers)
            {
                PriroraAssert.Assert(portDriver != null, "primaryBlacklightPort != null");
                portDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
            }
            // The flag is pushed once here, after subscribing, so drivers start with the current
            // value instead of waiting for a device-type change.
            this.UpdatePortDrivers();
        }
        /// <summary>
        /// Recomputed from the manager's list on every access. Drivers that appear later still get
        /// flag updates, but they are not subscribed to device-type changes, because that only
        /// happens in OnPortDriversBuilt.
        /// </summary>
        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
        {
            get
            {
                return this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();
            }
        }
        /// <summary>
        /// A device-type change on any primary driver calls LoadPartition. It does not call
        /// UpdatePortDrivers directly.
        /// </summary>
        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            this.LoadPartition();
        }
        public override void RemoveSymbol()
        {
            // The base method runs first, and the drivers then receive whatever DisposeStore holds
            // afterwards.
            base.RemoveSymbol();
            this.UpdatePortDrivers();
        }
        private void UpdatePortDrivers()
        {
            // RemoveSymbol can reach here before the drivers are built, so a null list is skipped
            // instead of being enumerated.
            if (this.portDriversManager.AllBlacklightPortDrivers != null)
            {
                foreach (PrimaryBlacklightPortDriver portDriver in this.PrimaryPortDrivers)
                {
                    portDriver.IsInLiveToBroadcastCompatibilityMode = DisposeStore;
                }
            }
        }
    }
}
