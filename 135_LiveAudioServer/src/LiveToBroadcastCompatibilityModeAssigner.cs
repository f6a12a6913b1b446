/*
 * Sets the live-to-broadcast compatibility flag on every primary Blacklight port driver from this
 * condition set's CheckQueue value. Once the port drivers are built, it hooks each port's
 * device-type change event and applies the flag. CheckPane reapplies the flag after the base
 * check. A device-type change calls DeleteVector on the set. Other kinds of Blacklight port driver
 * are filtered out and never touched.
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
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    class LiveToBroadcastCompatibilityModeAssigner : ReferenceQueueConditionSet, IServerBootstrapComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private LiveToBroadcastCompatibilityModeAssigner(BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController globalMadiOnBlacklightController) : base(globalMadiOnBlacklightController)
        {
            this.TraceConstruction();

            this.portDriversManager = portDriversManager;
            // Port hooks and the first flag assignment happen in OnPortDriversBuilt, not in the
            // constructor.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
        }

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

        private void OnPortDriversBuilt(object sender, EventArgs eventArgs)
        {
            foreach (var primaryBlacklightPort in this.BlacklightPorts)
            {
                PriroraAssert.Assert(primaryBlacklightPort != null, "primaryBlacklightPort != null");
                primaryBlacklightPort.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
            }

            this.AssignIsInLiveToBroadcastCompatibilityModeOnAllPorts();
        }

        private IEnumerable<PrimaryBlacklightPortDriver> BlacklightPorts
        {
            get
            {
                return this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();
            }
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs eventArgs)
        {
            this.DeleteVector();
        }

        public override void CheckPane()
        {
            base.CheckPane();

            this.AssignIsInLiveToBroadcastCompatibilityModeOnAllPorts();
        }

        private void AssignIsInLiveToBroadcastCompatibilityModeOnAllPorts()
        {
            // Without this guard, BlacklightPorts would call OfType on a null collection, which
            // throws.
            if (this.portDriversManager.AllBlacklightPortDrivers == null)
                return;

            foreach (var portDriver in this.BlacklightPorts)
            {
                // Every primary port gets the same value, the set's current CheckQueue.
                portDriver.IsInLiveToBroadcastCompatibilityMode = this.CheckQueue;
            }
        }
    }
}
