/*
 * Defines the integer codes that identify each kind of network component. Compiler warning CS1591
 * about missing XML documentation is switched off for this public enum and restored after it.
 */
#pragma warning disable 1591

namespace PRIRORA.NetworkDatabaseLib
{

    public enum NetworkComponentType
    {
        /// <summary>
        /// Zero is the default value of an unset enum field or variable, so an uninitialised
        /// component type reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Each member has an explicit value, so reordering or inserting names leaves existing
        /// codes unchanged.
        /// </summary>
        LiveFrontPanel = 1,
        LiveOverviewScreen = 2,
        LiveAudioServer = 3,
        LiveMetersDisplay = 4,
        LiveControlSurface = 5,
        LiveSmallScreen = 6,
        LiveMeterDataManager = 7,
        LiveTestHarness = 8,
        LiveTabletBridge = 9,
        LiveChannelView = 10,

        // Broadcast

        BroadcastFrontPanel = 11,
        BroadcastOverviewScreen = 12,
        BroadcastAppManager = 13,
        BroadcastAudioServer = 14,
        BroadcastMetersDisplay = 15,
        BroadcastControlSurface = 16,
        BroadcastSmallScreen = 17,
        BroacastMeterDataManager = 18,
        BroadcastMeterBridgeController = 19,
        BroadcastMeterBridge1 = 20,
        BroadcastMeterBridge2 = 21,
        BroadcastMeterBridge3 = 22,
        BroadcastMeterBridge4 = 23,
        BroadcastMeterBridge5 = 24,
        BroadcastTestHarness = 25,
        BroadcastSyslogServer = 26,
        BroadcastTinyScreen = 27,
        BroadcastAutomationMenu = 28,
        BroadcastEffectsMenu = 29,
        BroadcastChannelView1 = 30,
        BroadcastChannelView2 = 31,
        BroadcastSetupMenu = 32,
        /// <summary>
        /// Codes 33 to 36 carry neither the Live nor the Broadcast prefix.
        /// </summary>
        SystemStartSequencer = 33,
        HelpBrowser = 34,
        GroupSnoop = 35,
        DscopeManager = 36
    }
}

#pragma warning restore 1591
