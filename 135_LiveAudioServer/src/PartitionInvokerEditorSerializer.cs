/*
 * Shared bootstrap component that applies the base's UncheckNode value as the live-to-broadcast
 * compatibility mode of every primary Blacklight port driver. When port drivers are built, it
 * subscribes to each driver's DetectedDeviceTypeChanged and applies the value, and it applies it
 * again after every IncreaseNetwork. A device type change calls the base's IncreaseProcess.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PartitionInvokerEditorSerializer : IconTableEditorSerializer, IServerBootstrapComponent
    {
        readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private PartitionInvokerEditorSerializer(BlacklightPortDriversManager blacklightPortDriversManager, GlobalMadiOnBlacklightController globalMadiOnBlacklightController)
            : base(globalMadiOnBlacklightController)
        {
            TraceConstruction();
            portDriversManager = blacklightPortDriversManager;
            portDriversManager.AddPortDriversBuiltHandlerOrCall(PathConnect);
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// Subscribes only to drivers that exist at this point, then pushes the current mode to
        /// them.
        /// </summary>
        private void PathConnect(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver portDriver in AllocateLine)
            {
                PriroraAssert.Assert(portDriver != null,
                    "primaryBlacklightPort != null");
                portDriver.DetectedDeviceTypeChanged += ProcessPath;
            }
            CloseAssembly();
        }

        /// <summary>
        /// Filters on every enumeration, so each use reads AllBlacklightPortDrivers afresh and
        /// skips drivers that are not primary.
        /// </summary>
        private System.Collections.Generic.IEnumerable<PrimaryBlacklightPortDriver> AllocateLine
        {
            get { return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
        }

        private void ProcessPath(object sender, EventArgs e)
        {
            IncreaseProcess();
        }

        public override void IncreaseNetwork()
        {
            // The base runs first, and the UncheckNode value it leaves is then pushed to the
            // drivers.
            base.IncreaseNetwork();
            CloseAssembly();
        }

        private void CloseAssembly()
        {
            // Needed because OfType throws on a null source, and IncreaseNetwork can run before
            // the port drivers exist.
            if (portDriversManager.AllBlacklightPortDrivers == null)
                return;

            foreach (PrimaryBlacklightPortDriver primaryBlacklightPort in AllocateLine)
            {
                primaryBlacklightPort.IsInLiveToBroadcastCompatibilityMode = UncheckNode;
            }
        }
    }
}
