/*
 * A static registry holding one name function per per-card regular, built once in the static
 * constructor so the set of ports never changes afterwards. Outside Talberen, names are read from
 * and written to those functions, and each function's NameChanged is forwarded as
 * DeviceNameChanged with the port number. Under Talberen, setting is a no-op, reads come from
 * TalberenUtils.BridgeDeviceName, and no change events are ever raised. Host-id providers build
 * their port list from this registry and re-resolve whenever DeviceNameChanged fires.
 */
using BlacklightIIBridge.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public static class BlacklightBridgeDeviceNameProvider
    {
        /// <summary>
        /// Keyed by regular (port number), not by index; filled once in the static constructor and
        /// only read afterwards.
        /// </summary>
        private static readonly Dictionary<int, BlacklightBridgeDeviceNameFunction> MPortToBlBridgeNameMap;

        static BlacklightBridgeDeviceNameProvider()
        {
            MPortToBlBridgeNameMap = new Dictionary<int, BlacklightBridgeDeviceNameFunction>();

            foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                MPortToBlBridgeNameMap[port] = new BlacklightBridgeDeviceNameFunction(port);

                // Under Talberen, name-change events are not wired, so DeviceNameChanged is never
                // raised there.
                if (!TalberenUtils.EnvironmentIsTalberen)
                {
                    MPortToBlBridgeNameMap[port].NameChanged += OnDeviceNameFunctionChanged;
                }
            }
        }

        public static void SetDeviceName(int portNumber, string name)
        {
            // Under Talberen, names come from TalberenUtils and cannot be set here.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            BlacklightBridgeDeviceNameFunction mappedProperty;

            // Unmapped ports are ignored, and an unchanged name skips SetValue; for example,
            // setting "X" on a port that already holds "X" does nothing, so no change event
            // follows.
            if (MPortToBlBridgeNameMap.TryGetValue(portNumber, out mappedProperty) && !mappedProperty.CurrentTextValue.TxtValue.Equals(name))
            {
                // No event is raised here; any notification comes later through the function's
                // UpdateHardware override.
                mappedProperty.SetValue(new TextValueEventArgs(name), false, FunctionNewValueOrigin.Unknown);
            }
        }

        public static string GetDeviceName(int portNumber)
        {
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                // Under Talberen, the name comes from TalberenUtils for any port number, mapped or not.
                return TalberenUtils.BridgeDeviceName(portNumber);
            }

            BlacklightBridgeDeviceNameFunction mappedProperty;

            if (MPortToBlBridgeNameMap.TryGetValue(portNumber, out mappedProperty))
            {
                return mappedProperty.CurrentTextValue.TxtValue;
            }

            // Outside Talberen, a port with no function yields null rather than an exception.
            return null;
        }

        public static Dictionary<int, string> GetAllDeviceNamesByPort()
        {
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                // Same keys as the map, so Talberen and non-Talberen results cover the same ports;
                // only the source of the names differs.
                return MPortToBlBridgeNameMap.ToDictionary(entry => entry.Key, entry => TalberenUtils.BridgeDeviceName(entry.Key));
            }
            else
            {
                // Returns a snapshot; later name changes are not reflected in the returned
                // dictionary.
                return MPortToBlBridgeNameMap.ToDictionary(entry => entry.Key, entry => entry.Value.CurrentTextValue.TxtValue);
            }
        }

        public static event EventHandler<IntValueEventArgs> DeviceNameChanged;

        private static void RaiseDeviceNameChanged(IntValueEventArgs e)
        {
            // Sender is null because the event belongs to a static class; the port number is in
            // the args.
            DeviceNameChanged?.Invoke(null, e);
        }

        private static void OnDeviceNameFunctionChanged(object sender, IntValueEventArgs e)
        {
            // Null arguments are dropped and not forwarded.
            if (e == null)
            {
                return;
            }

            RaiseDeviceNameChanged(e);
        }
    }
}
