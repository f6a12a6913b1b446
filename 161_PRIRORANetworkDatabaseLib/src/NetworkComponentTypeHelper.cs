using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>
    /// Helper static class to be used to determine SSS IDs that match/correspond with network component types.
    /// </summary>
    public static class NetworkComponentTypeHelper
    {
        /// <summary>
        /// Trace source for tracing messages from the component type helper.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkComponentTypeHelper");

        /// <summary>  
        /// (Read-only) list of system startup sequencer IDs vs network component type.  
        /// </summary> 
        private static readonly Dictionary<NetworkComponentType, string> s_systemStartSequencerId = new Dictionary<NetworkComponentType, string>
        {
            [NetworkComponentType.BroadcastChannelView1] = "TempestBroadcast.BroadcastChannelView1",
            [NetworkComponentType.BroadcastChannelView2] = "TempestBroadcast.BroadcastChannelView2",
            [NetworkComponentType.BroadcastOverviewScreen] = "TempestBroadcast.BroadcastOverviewScreen",
            [NetworkComponentType.BroadcastAutomationMenu] = "TempestBroadcast.BroadcastAutomationMenu",
            [NetworkComponentType.BroadcastEffectsMenu] = "TempestBroadcast.BroadcastEffectsMenu",
            [NetworkComponentType.BroadcastSetupMenu] = "TempestBroadcast.BroadcastSetupMenu",
            [NetworkComponentType.BroadcastControlSurface] = "TempestBroadcast.BroadcastControlSurface",
            [NetworkComponentType.BroacastMeterDataManager] = "TempestBroadcast.BroadcastMeterDataManager",
            [NetworkComponentType.BroadcastAudioServer] = "TempestBroadcast.BroadcastAudioServer",
            [NetworkComponentType.BroadcastAppManager] = "TempestBroadcast.BroadcastAppManager",
            [NetworkComponentType.BroadcastFrontPanel] = "TempestBroadcast.BroadcastFrontPanel"
            // NOTE THAT THERE ARE SHUTDOWN COMPONENTS THAT DO NOT HAVE SSS FILES
        };

        /// <summary>
        /// If the system start sequencer is asked for, return true if we have the service name.
        /// </summary>
        /// <param name="appId">service name</param>
        /// <returns>true if we have service name</returns>
        public static bool CheckSystemStartSequencerIdExists(string appId)
        {
            // Matches the whole id string exactly and case-sensitively, so "BroadcastChannelView1"
            // without the "TempestBroadcast." prefix returns false. The lookup scans every value
            // in the table, and a null appId returns false without throwing.
            return s_systemStartSequencerId.ContainsValue(appId);
        }

        /// <summary>
        /// If the system start sequencer is asked for, return true if we have the component type.
        /// </summary>
        /// <param name="appNetworkComponentType">Network component Type service name</param>
        /// <returns>true if we have service name</returns>
        public static bool CheckSystemStartSequencerIdExists(NetworkComponentType appNetworkComponentType)
        {
            // Types left out of the table return false here, for example the meter bridges and the
            // Live types. The note on the table says some shutdown components have no entry.
            return s_systemStartSequencerId.ContainsKey(appNetworkComponentType);
        }

        /// <summary>
        /// Gets SSS ID that matches a network component type.
        /// </summary>
        /// <param name="networkComponentType">Network component type for which the caller explicitly requires the matching  
        /// systems startup sequencer ID.</param>
        /// <returns>Systems startup sequencer ID.</returns>
        public static string GetSystemStartSequencerId(this NetworkComponentType networkComponentType)
        {
            // The table is only read after it is built, so this lookup needs no lock.
            if (s_systemStartSequencerId.TryGetValue(networkComponentType, out var systemStartSequencerIdResult))
            {                
                return systemStartSequencerIdResult;
            }

            // A missing type does not throw or return null. The error text itself is returned in
            // place of an id, so callers cannot tell it apart by null and should check
            // CheckSystemStartSequencerIdExists first.
            var error = "No valid SSS ID was found for network component type " + networkComponentType.ToString();
            s_trace.TraceEvent(TraceEventType.Error, 0, "GetSystemStartSequencerId: " + error);
            return error;
        }

        /// <summary>
        /// Return a shorter version of the enum for compact display.
        /// </summary>
        /// <param name="networkComponentType">the enum to shorten</param>
        /// <returns>the shortened string</returns>
        public static string ShortEnumName(this NetworkComponentType networkComponentType)
        {
            // Strips every lowercase ASCII letter and keeps capitals and digits. For example,
            // BroadcastMeterBridge3 becomes "BMB3". Different enum names can shorten to the same
            // string.
            return Regex.Replace(networkComponentType.ToString(), "[a-z]", string.Empty);
        }

        /// <summary>
        /// Get the complete list of types for the meter bridges. Only includes Broadcast (chassis 1) ones, so far.
        /// </summary>
        /// <returns>the list of MeterBridges</returns>
        public static IEnumerable<NetworkComponentType> GetMeterBridgeScreenNetworkComponentTypes()
        {
            // A fixed, ordered set of five. Adding a sixth meter bridge type needs a line here and
            // a matching case in ToComponentType.
            yield return NetworkComponentType.BroadcastMeterBridge1;
            yield return NetworkComponentType.BroadcastMeterBridge2;
            yield return NetworkComponentType.BroadcastMeterBridge3;
            yield return NetworkComponentType.BroadcastMeterBridge4;
            yield return NetworkComponentType.BroadcastMeterBridge5;
        }

        /// <summary>  
        /// Gets component type that matches a network component type.  
        /// </summary> 
        /// <param name="networkComponentType">network component type</param>  
        /// <returns>Component type</returns>
        public static ComponentType ToComponentType(this NetworkComponentType networkComponentType)
        {
            // Note that all the network component types listed below are defined in enumeration class 
            // PRIRORA.NetworkTypes.NetworkComponentTypes. This enumeration class is defined within the NetworkTypes project/source directory.
            switch (networkComponentType)
            {
                // Live and Broadcast variants of the same kind fall through to a single
                // ComponentType, so the mapping loses which variant it was.
                case NetworkComponentType.LiveFrontPanel:
                case NetworkComponentType.BroadcastFrontPanel:
                    return ComponentType.FrontPanel;
                case NetworkComponentType.LiveAudioServer:                
                case NetworkComponentType.BroadcastAudioServer:
                    return ComponentType.AudioServer;
                case NetworkComponentType.LiveOverviewScreen:
                case NetworkComponentType.BroadcastOverviewScreen:
                    return ComponentType.OverviewScreen;
                case NetworkComponentType.LiveMetersDisplay:
                case NetworkComponentType.BroadcastMetersDisplay:
                    return ComponentType.MetersDisplay;
                case NetworkComponentType.LiveControlSurface:                
                case NetworkComponentType.BroadcastControlSurface:
                    return ComponentType.ControlSurface;
                case NetworkComponentType.LiveSmallScreen:
                case NetworkComponentType.BroadcastSmallScreen:
                    return ComponentType.SmallScreen;
                case NetworkComponentType.LiveMeterDataManager:
                // The enum member really is spelled "BroacastMeterDataManager", and it is listed
                // that way in the SSS table too.
                case NetworkComponentType.BroacastMeterDataManager:
                    return ComponentType.MeterDataManager;                    
                case NetworkComponentType.LiveTestHarness:
                case NetworkComponentType.BroadcastTestHarness:
                    return ComponentType.TestHarness;
                // Only a Live tablet bridge exists here. Any Broadcast counterpart would go to the
                // default case.
                case NetworkComponentType.LiveTabletBridge:
                    return ComponentType.TabletBridge;
                // LiveChannelView has no number, yet it shares ChannelView1 with
                // BroadcastChannelView1.
                case NetworkComponentType.LiveChannelView:
                case NetworkComponentType.BroadcastChannelView1:
                    return ComponentType.ChannelView1;
                case NetworkComponentType.BroadcastChannelView2:
                    return ComponentType.ChannelView2;
                case NetworkComponentType.BroadcastAppManager:
                    return ComponentType.AppManager;
                // The meter bridge controller is kept separate from the five numbered bridges.
                case NetworkComponentType.BroadcastMeterBridgeController:
                    return ComponentType.MeterBridgeController;
                case NetworkComponentType.BroadcastMeterBridge1:
                    return ComponentType.MeterBridge;
                case NetworkComponentType.BroadcastMeterBridge2:
                    return ComponentType.MeterBridgeScreen2;
                case NetworkComponentType.BroadcastMeterBridge3:
                    return ComponentType.MeterBridgeScreen3;
                case NetworkComponentType.BroadcastMeterBridge4:
                    return ComponentType.MeterBridgeScreen4;
                case NetworkComponentType.BroadcastMeterBridge5:
                    return ComponentType.MeterBridgeScreen5;
                case NetworkComponentType.BroadcastTinyScreen:
                    return ComponentType.TinyScreen;
                case NetworkComponentType.BroadcastAutomationMenu:
                    return ComponentType.AutomationMenu;
                case NetworkComponentType.BroadcastEffectsMenu:
                    return ComponentType.EffectsMenu;
                case NetworkComponentType.BroadcastSetupMenu:
                    return ComponentType.SetupMenu;
                // Anything not listed, including meter displays without a pair and new enum
                // values, comes back as Unknown rather than throwing.
                default:
                    return ComponentType.UnSet;
            }
        }
    }
}
