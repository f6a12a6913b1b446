/*
 * Starts optional platform services chosen by a set of flags: each flag that is set constructs one
 * or more settings viewers, initialises a store, or initialises the console name configuration.
 * The software updater is kept in a static field so that SetControlSoftwareUpdatersVersionDataName
 * can reach it later. That method works only after Init has run with the ControlSoftwareUpdater
 * flag.
 */
using PRIRORA.UtilsLib;

using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.DisplayStrings;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.RalneRen.Platform.ConsoleName;


namespace PRIRORA.RalneRen.Platform
{
    using PRIRORA.Severity;

    public static class RalneRenInit
    {
        private static global::PRIRORA.RalneRen.Platform.ControlSoftwareUpdater controlSoftwareUpdater;
        private static SeverityTraceSource mth = new SeverityTraceSource("RalneRenInit", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Each flag is checked on its own, so any combination can be passed. The viewers built
        /// with new are not stored by this class.
        /// </summary>
        public static void Init(RalneRenInitFlags initOptions)
        {
            // Settings

            if (initOptions.HasFlag(RalneRenInitFlags.SettingsViewer))
            {
                new SystemSettingsViewer();
                ChannelNameDisplayStringInit.Init();
                DisplayAsDelayUnitConverterHelper.RegisterWithSettingsViewerAndHelper();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.CapabilitiesViewer))
            {
                new SystemCapabilitiesViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.PathNumMapViewer))
            {
                new PathNumMapViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.PhysicalModelViewer))
            {
                new PhysicalModelSettingViewer();
            }
            if (initOptions.HasFlag(RalneRenInitFlags.ControlSoftwareUpdater))
            {
                // Calling Init again with this flag replaces the stored updater with a new one.
                controlSoftwareUpdater = new global::PRIRORA.RalneRen.Platform.ControlSoftwareUpdater();
            }


            if (initOptions.HasFlag(RalneRenInitFlags.HardwareConfigurationStoreMaster))
            {
                // If both store flags are set, Master wins: Initialise(true) runs and the Slave
                // branch is skipped.
                ConsoleHardwareConfigStore.Initialise(true);
            }

            else if (initOptions.HasFlag(RalneRenInitFlags.HardwareConfigurationStoreSlave))
            {
                ConsoleHardwareConfigStore.Initialise(false);
            }
            
            if (initOptions.HasFlag(RalneRenInitFlags.ConnectivityModeViewer))
            {
                new ConnectivityModeSettingViewer();
                new ConnectionActiveSettingViewer();
                new AppNetworkModeSettingsViewer(NetworkTypes.AssignerFunctionLocation.Here);
            }

            if(initOptions.HasFlag(RalneRenInitFlags.ConsoleNameConfiguration))
            {
                // This initialises the shared Singleton instance, so every user of
                // Singleton<ConsoleNameConfiguration> sees the same configuration.
                Singleton<ConsoleNameConfiguration>.Instance.Initialise();
            }

            if (initOptions.HasFlag(RalneRenInitFlags.ConsoleNameViewer))
            {
                new ConsoleNameSettingViewer();
            }

            if (initOptions.HasFlag(RalneRenInitFlags.DanteOwnershipNameViewer))
            {
                new DanteOwnershipNameSettingViewer();
            }

        }


        public static void SetControlSoftwareUpdatersVersionDataName(string name)
        {
            // If Init never created an updater, the name is dropped and only an error is traced.
            if (controlSoftwareUpdater != null)
            {
                controlSoftwareUpdater.SetVersionDataName(name);
            }
            else
            {
                mth.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ControlSoftwareUpdater has not been initialised - so the version data name cannot be changed to \"{0}\"", name);
            }
        }
    }
}
