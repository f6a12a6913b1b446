/*
 * Keeps the live-to-broadcast compatibility flag of every primary Blacklight port driver in step
 * with the inherited InsertLine value. Once the port drivers are built, it subscribes to each
 * primary port's DetectedDeviceTypeChanged, which triggers RebuildDisk, and then applies the flag.
 * LoadStub applies the flag again after the base load, so the ports follow whatever value was
 * loaded.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveToBroadcastCompatibilityController : DirectoryManagerSymbolSite, IServerBootstrapComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private LiveToBroadcastCompatibilityController(BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController madiController)
            : base(madiController)
        {
            TraceConstruction();
            // The field has to be set before the handler is registered, because OnPortDriversBuilt
            // reads portDriversManager.
            this.portDriversManager = portDriversManager;

            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

        private void OnPortDriversBuilt(Object sender, EventArgs e)
        {
            // Each primary port is subscribed once per call of this handler.
            foreach (var blacklightPort in PrimaryPortDrivers)
            {
                var primaryBlacklightPort = blacklightPort;
                PriroraAssert.Assert(primaryBlacklightPort != null, "primaryBlacklightPort != null");
                primaryBlacklightPort.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            }
            ApplyCompatibilityMode();
        }

        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
        {
            // OfType keeps only PrimaryBlacklightPortDriver instances, so other driver types, and
            // nulls, are skipped.
            get { return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
        }

        private void OnDetectedDeviceTypeChanged(Object sender, EventArgs e)
        {
            RebuildDisk();
        }

        public override void LoadStub()
        {
            base.LoadStub();
            ApplyCompatibilityMode();
        }

        private void ApplyCompatibilityMode()
        {
            // While no drivers exist, nothing is applied. The flag is then set when
            // OnPortDriversBuilt runs.
            if (portDriversManager.AllBlacklightPortDrivers != null)
            {
                foreach (var blacklightPort in PrimaryPortDrivers)
                {
                    // Every primary port gets the same value, taken from the base class.
                    blacklightPort.IsInLiveToBroadcastCompatibilityMode = InsertLine;
                }
            }
        }
    }
}
