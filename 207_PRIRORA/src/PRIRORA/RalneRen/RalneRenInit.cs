using System;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.TempoTapTimer;
using PRIRORA.RalneRen.Telnet;
using PRIRORA.RalneRen.ConsoleName;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Flags to be passed to <see cref="RalneRenInit.Init"/> to determine which parts should be initialized
    /// </summary>
    [Flags]
    public enum RalneRenInitFlags
    {
        /// <summary>
        /// System Settings Viewer
        /// </summary>
        SettingsViewer                  = 1 << 0,

        /// <summary>
        /// System Capabilities Viewer
        /// </summary>
        CapabilitiesViewer              = 1 << 1,

        /// <summary>
        /// Physical model controls hardware configuration
        /// </summary>
        PhysicalModelViewer             = 1 << 3,

        /// <summary>
        /// Hardware configuration settings master
        /// </summary>
        HardwareConfigurationStoreMaster = 1 << 4,

        /// <summary>
        /// Hardware configuration settings slave
        /// </summary>
        HardwareConfigurationStoreSlave = 1 << 5,

        /// <summary>
        /// Viewer for path number map settings
        /// </summary>
        PathNumMapViewer                = 1 << 6,

        /// <summary>
        /// Handling of control software updating
        /// </summary>
        ControlSoftwareUpdater          = 1 << 7,

        /// <summary>
        /// Viewer for connectivity / application network mode
        /// </summary>
        ConnectivityModeViewer          = 1 << 8,

        /// <summary>
        /// Console Name viewer
        /// </summary>
        ConsoleNameViewer               = 1 << 9,

        /// <summary>
        /// Console Name configuration
        /// </summary>
        ConsoleNameConfiguration        = 1 << 10
    }

    /// <summary>
    /// Common initialisation steps for clients
    /// </summary>
    public class RalneRenInit
    {
        /// <summary>
        /// Perform initialisation using the given options
        /// </summary>
        /// <param name="initOptions"></param>
        public static void Init(RalneRenInitFlags initOptions)
        {
            // Flags are tested independently, so any combination may be passed; the order of the
            // steps below is the creation order.
            if (initOptions.HasFlag(RalneRenInitFlags.SettingsViewer))
            {
                new SystemSettingsViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.CapabilitiesViewer))
            {
                new SystemCapabilitiesViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.PathNumMapViewer))
            {
                new PathNumMapViewer();
            }
            // Must be created before a PowerStatusManager is built, since that reads the physical
            // model viewer's singleton in its constructor.
            if (initOptions.HasFlag(RalneRenInitFlags.PhysicalModelViewer))
            {
                new PhysicalModelSettingViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.ControlSoftwareUpdater))
            {
                new global::RalneRen.OptionsManagerUpdater();
            }
            // Master and slave are exclusive here; if both flags are set, master wins and the
            // slave flag is ignored.
            if (initOptions.HasFlag(RalneRenInitFlags.HardwareConfigurationStoreMaster))
            {
                ConsoleHardwareConfigStore.RebuildQueue(true);
            }
            else if (initOptions.HasFlag(RalneRenInitFlags.HardwareConfigurationStoreSlave))
            {
                ConsoleHardwareConfigStore.RebuildQueue(false);
            }
            // One flag creates three viewers, with the network mode viewer placed on the splash
            // location.
            if (initOptions.HasFlag(RalneRenInitFlags.ConnectivityModeViewer))
            {
                new ConnectivityModeSettingViewer();
                new ConnectionActiveSettingViewer();
                new AppNetworkModeSettingsViewer(AssignerFunctionLocation.Splash);
            }
            // The configuration is initialised before the name viewer, which comes next when both
            // flags are set.
            if (initOptions.HasFlag(RalneRenInitFlags.ConsoleNameConfiguration))
            {
                Singleton<ConsoleNameConfiguration>.Instance.Initialise();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.ConsoleNameViewer))
            {
                new ConsoleNameSettingViewer();
            }
        }
    }
}
