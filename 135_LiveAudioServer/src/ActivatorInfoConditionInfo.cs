/*
 * Supplies device names for tie-line card ports as a single shared MEF part. The constructor
 * builds one TreeNodeQueueConditionInfo per tie-line card regular and routes each one's
 * OnDeviceNameChanged into this class's DeviceNameChanged event. Lookups read the provider's
 * current text value. When WindowTokenConditionInfo.IsControlMap is set, names are instead
 * generated locally from the port number.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    [Export(typeof(IProvidesBlacklightBridgeDeviceNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ActivatorInfoConditionInfo : IProvidesBlacklightBridgeDeviceNames
    {
        /// <summary>
        /// Keyed by tie-line card port number and filled only in the constructor, so its set of
        /// keys is fixed for the life of the object.
        /// </summary>
        readonly Dictionary<int, TreeNodeQueueConditionInfo> _deviceNameProviders;
        
        /// <summary>
        /// Initializes a new instance of the ActivatorInfoConditionInfo class.
        /// </summary>
        [ImportingConstructor]
        public ActivatorInfoConditionInfo()
        {
            _deviceNameProviders = new Dictionary<int, TreeNodeQueueConditionInfo>();
            foreach (var pn in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TieLineCards))
            {
                _deviceNameProviders[pn] = new TreeNodeQueueConditionInfo(pn);
                _deviceNameProviders[pn].OnDeviceNameChanged += childConditionInfoOnDeviceNameChanged;
            }
        }

        public string GetDeviceName(int portNumber)
        {
            // In control-map mode the stored providers are bypassed, so a name is produced even
            // for a port that has no entry in the dictionary.
            if (WindowTokenConditionInfo.IsControlMap)
                return WindowTokenConditionInfo.GenerateLocalDeviceName(portNumber);

            TreeNodeQueueConditionInfo provider;
            // A port with no provider yields null rather than throwing, so callers must handle
            // null.
            return _deviceNameProviders.TryGetValue(portNumber, out provider) ? provider.CurrentTextValue.TxtValue : null;
        }

        public Dictionary<int, string> GetAllDeviceNamesByPort()
        {
            if (WindowTokenConditionInfo.IsControlMap)
                return _deviceNameProviders.ToDictionary(kvp => kvp.Key, kvp => WindowTokenConditionInfo.GenerateLocalDeviceName(kvp.Key));

            // A new dictionary is built on each call, so the result is a snapshot that later name
            // changes do not update.
            return _deviceNameProviders.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.CurrentTextValue.TxtValue);
        }

        public event EventHandler<IntValueEventArgs> DeviceNameChanged;

        void DoDeviceNameChanged(IntValueEventArgs e)
        {
            DeviceNameChanged?.Invoke(this, e);
        }

        void childConditionInfoOnDeviceNameChanged(object sender, IntValueEventArgs e)
        {
            // Null arguments are dropped so DeviceNameChanged subscribers never receive a null e.
            if (e == null)
                return;

            DoDeviceNameChanged(e);
        }
    }
}
