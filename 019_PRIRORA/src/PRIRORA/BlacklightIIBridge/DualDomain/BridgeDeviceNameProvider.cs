/*
 * A static registry creates one name function for each index port the first time the type is used.
 * It answers name lookups and merges the per-port change events into one static event. In the
 * Talberen environment, names come from a fixed format instead of the functions, and no per-port
 * events are subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public static class BridgeDeviceNameProvider
    {
        #region Instances

        private static readonly Dictionary<int, global::BlacklightIIBridge.DualDomain.BridgeDeviceNameFunction> deviceNameFunctions;

        static BridgeDeviceNameProvider()
        {
            deviceNameFunctions = new Dictionary<int, global::BlacklightIIBridge.DualDomain.BridgeDeviceNameFunction>();

            // Ports come from the same Indices regularity that BridgeDeviceNameFunction uses in
            // its function IDs.
            foreach (var portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Indices))
            {
                deviceNameFunctions[portNumber] = new global::BlacklightIIBridge.DualDomain.BridgeDeviceNameFunction(portNumber);
                // The environment check runs once, during type initialization, so later changes to
                // the console flags never add these subscriptions.
                if (!TalberenUtils.EnvironmentIsTalberen)
                {
                    deviceNameFunctions[portNumber].DeviceNameChanged += OnDeviceNameFunctionChanged;
                }
            }
        }
        #endregion

        #region PublicFunctions

        public static string GetDeviceName(int portNumber)
        {
            // This check runs on every call; in Talberen any port gets a name, even one with no
            // function.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                return TalberenUtils.BridgeDeviceName(portNumber);
            }

            global::BlacklightIIBridge.DualDomain.BridgeDeviceNameFunction deviceName;

            // Outside Talberen, a port with no registered function returns null.
            return deviceNameFunctions.TryGetValue(portNumber, out deviceName) ? deviceName.CurrentTextValue.TxtValue : null;
        }

        public static Dictionary<int, string> GetAllDeviceNamesByPort()
        {
            // Both branches take their keys from the dictionary, so in Talberen this returns only
            // registered ports, which is narrower than GetDeviceName.
            return TalberenUtils.EnvironmentIsTalberen
                       ? deviceNameFunctions.ToDictionary(pair => pair.Key, pair => TalberenUtils.BridgeDeviceName(pair.Key))
                       : deviceNameFunctions.ToDictionary(pair => pair.Key, pair => pair.Value.CurrentTextValue.TxtValue);
        }
        #endregion

        #region DeviceNameChanged

        public static event EventHandler<IntValueEventArgs> DeviceNameChanged;

        private static void RaiseDeviceNameChanged(IntValueEventArgs eventArgs)
        {
            // The sender is null because the event is static.
            DeviceNameChanged?.Invoke(null, eventArgs);
        }

        private static void OnDeviceNameFunctionChanged(object sender,
            IntValueEventArgs eventArgs)
        {
            // Events with null args are dropped instead of being forwarded.
            if (eventArgs == null)
            {
                return;
            }

            RaiseDeviceNameChanged(eventArgs);
        }
        #endregion
    }
}
