using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RouterCard;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
    #region PackageSiteDatabaseEditor
    /// <summary>
    /// Implements basic functionality every card should have.
    /// Behaviour is defined by actions to be taken when the host and devices change and initialises parameters for the card.
    /// </summary>
    internal sealed class PackageSiteDatabaseEditor
    {
        /// <summary>
        /// Parameter that clears the attention lights of the rack.
        /// </summary>
        public IControlsParameter<bool> BatchBuildMemory { get { return clearAttentionLeds; } }

        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        private readonly ParameterController<bool> clearAttentionLeds;

        #region Construction
        /// <summary>
        /// Create the router card functionality including the parameters.
        /// </summary>
        /// <param name="port">Port that this card connects to.</param>
        /// <param name="devices">The database that child devices may be found on.</param>
        /// <param name="deviceIndex">The present index on the host for this card.</param>
        public PackageSiteDatabaseEditor(MadiPortDriver port, DeviceCollection devices, int deviceIndex)
        {
            // Create parameters. These have to be created even if the host devices are not locally accessible to ensure enum blocks have been declared
            // to the host.
            AssignerRegularity regularity;
            int index;
            int number;
            // The assigner arguments come from the port, so every card on one port shares the same
            // regularity, index and number.
            Extensions.GetAssignerFunctionArguments(port, out regularity, out index, out number);

            this.devices = devices;
            this.deviceIndex = deviceIndex;

            // Parameter that clears the attention lights of this rack.
            this.clearAttentionLeds = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex + 1), regularity, index, number);

            // Re-evaluate whenever devices are added or removed or their settings change.
            devices.CollectionChanged += this.OnCollectionChanged;
            // Only settings events for this card's own device index and of type DeviceSettings
            // lead to a re-evaluation.
            devices.SettingsChanged += this.OnSettingsChanged;
            // Check if attention lights should be used
            UpdateAttentionLeds();
            // Register attention lights clearing function with global clear function.
            PRIRORA.BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(((ParameterController)this.clearAttentionLeds)
                .GenericFunction as BoolGenericFunction);
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Device driver representing the router card on the DSP core.
        /// </summary>
        private DeviceDriverBase DeviceDriver { get { return this.devices.GetDevice(this.deviceIndex); } }

        /// <summary>
        /// Returns <tt>true</tt> if this instance has Tx on it's channel.
        /// Returns <tt>false</tt> otherwise and also when the device driver is not yet available or not sent to the host.
        /// </summary>
        private bool HostIsMasterOfManagedDevice { get; set; }

        private void OnCollectionChanged(object sender, EventArgs e) { this.UpdateAttentionLeds(); }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            if (e.DeviceIndex != this.deviceIndex)
                return;

            if (!(e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings))
                return;

            this.UpdateAttentionLeds();
        }

        /// <summary>
        /// Install, overwrite or remove functions based on whether the device driver is available, has the right settings and the host has Tx.
        /// </summary>
        private void UpdateAttentionLeds()
        {
            var device = this.DeviceDriver;
            if (device != null)
                if (device as IHostsRouterCard is var host && host != null)
                    if (host.RouterCard is var routerCard && routerCard != null)
                    {
                        // Set up master rack behaviour if appropriate
                        this.HostIsMasterOfManagedDevice = device.Settings.HostHasTx == true;
                        // Only a host that has Tx gets Control; any other host still attaches, but
                        // Hidden, so the light clearing is not offered there.
                        routerCard.AttentionClearAll.NetParameter.Attach(this.clearAttentionLeds, this.HostIsMasterOfManagedDevice ? ControlLevel.Control : ControlLevel.Hidden);
                        // Returning here skips the detach below, which is for when no router card
                        // is reachable.
                        return; // Done
                    }

            // Reached when the device, its host interface or its router card is missing, so any
            // earlier attachment is removed.
            var parameter = ((IMapsToParameter)this.clearAttentionLeds).Parameter;
            if (parameter != null)
                parameter.Detach(this.clearAttentionLeds);
        }
        #endregion


        [Export(typeof(IControlsIndexedDevice))]
        private class IndexedDeviceControl : IControlsIndexedDevice
        {
            #region IControlsIndexedDevice interface
            /// <summary>
            /// The instance is kept alive only by the event handlers and the global registration
            /// made in its constructor.
            /// </summary>
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex) { new PackageSiteDatabaseEditor(port, devices, deviceIndex); }
            #endregion
        }
    }
    #endregion
}
