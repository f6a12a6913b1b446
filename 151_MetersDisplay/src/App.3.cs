/*
 * Configures how the meters display app starts. The static constructor sets the meter update
 * interval, then the overrides supply named init parameters, add this app's own steps to the base
 * init sections, set the network masters and choose the assigner. The steps for each section are
 * built by BeginConfig, NonDispatcherBeginConfig, MiddleConfig and DispatcherConfig.
 */
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.RalneRen.Platform;
using PRIRORA.MeterSlotsLib;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    sealed partial class App : PriroraWpfApp
    {
        /// <summary>
        /// A static constructor runs before the first App instance is created, so the 10 ms meter
        /// update interval is already set when the init steps later create the meter settings
        /// singleton.
        /// </summary>
        static App()
        {
            // Change the value from default
            MeterSettings.MeterUpdateMs = 10.0;
        }

        protected override void ConfigureInitParameters()
        {
            // The base parameters are added first, and this app's own parameters are added after
            // them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.Default);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MetersDisplay);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", true);

            // The sizes are in bytes: 350 MiB maximum and 300 MiB high. Normal is 85% of high, so
            // 314572800 × 0.85 = 267386880, which is 255 MiB; the cast drops any fraction.
            long maximumMemoryUse = 350L * 1024 * 1024;
            long highMemoryUse = 300L * 1024 * 1024;
            long normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);

            InitParameters.AddParameter<RalneRenInitFlags>("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.Default);
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is set up first. Each helper then appends its steps to the section
            // the base returns, so these steps run inside that section, after whatever the base
            // has already put there.
            base.ConfigureInitOrder();
            BeginConfig(GetWpfAppBeginInitSection());
            NonDispatcherBeginConfig(GetWpfAppNonDispatcherBeginInitSection());
            MiddleConfig(GetWpfAppNonDispatcherMiddleInitSection());
            DispatcherConfig(GetWpfAppDispatcherMainInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Slice, NetworkComponentType.FrontPanel);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.FrontPanel);
            // The assigner control view models get the shared SurfaceIdProvider singleton, not a
            // new instance.
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // Each call returns a new MetersDisplayAssigner.
            return new MetersDisplayAssigner();
        }
    }
}
