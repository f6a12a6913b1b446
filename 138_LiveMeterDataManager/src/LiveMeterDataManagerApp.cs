/*
 * Sets up the live meter data manager as a Tempest console app by filling in init parameters and
 * appending three steps to the console main init section. The base class's parameters and order
 * are set up first, and then this class adds its own. The steps run in the order added: the
 * assigner is created, the clients-manager singleton is touched, and then network group resolution
 * is configured. Garbage test memory limits are set as a maximum, a high mark and a normal mark.
 */
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;

namespace LiveMeterDataManager
{
    internal class LiveMeterDataManagerApp : TempestConsoleApp
    {
        public LiveMeterDataManagerApp()
        {
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is built first so the console main init section exists before
            // elements are appended to it.
            base.ConfigureInitOrder();

            AddMainInitElements(GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters()
        {
            // The base defaults are added first, and the keyed parameters below are added on top
            // of them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope",
                DetectionScope.ExcludeThoseInDNPDummyRange);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.LIVE_METER_DATA_MANAGER);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            var garbageTestMaximumMemoryUse = 300L * 1024 * 1024; // 300MB
            var garbageTestHighMemoryUse = 250L * 1024 * 1024; // 250MB
            // The normal mark is 85% of the high mark: 262,144,000 bytes times 0.85 gives
            // 222,822,400 bytes. The long cast would truncate any fraction.
            var garbageTestNormalMemoryUse = (long)(garbageTestHighMemoryUse * 0.85); // 212.5MB

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", garbageTestMaximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", garbageTestHighMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", garbageTestNormalMemoryUse);
        }

        private void AddMainInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Assigner", CreateAssigner));
            section.AddLast(CreateInitElement("MeterDataServiceClientsManager",
                args => { var x = Singleton<MeterDataServiceClientsManager>.Instance; }));
            section.AddLast(CreateInitElement("Configure Network Group Settings", ConfigureNetworkGroupSettings));
        }

        private void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetResolveComponentUsingNetworkGroup(
                NetworkComponentType.LIVE_METER_DATA_MANAGER,
                new[] { MachineRank.RCC_PRIMARY, MachineRank.SECONDARY });

            // Only machines with one of the two ranks listed above make the command status manager
            // the endpoint master. Any other rank skips this step.
            if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.RCC_PRIMARY ||
                NetworkGroupManager.Instance.GetMachineRank() == MachineRank.SECONDARY)
                NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LIVE_METER_DATA_MANAGER,
                    NetworkComponentType.COMMAND_STATUS_MANAGER);
        }

        private void CreateAssigner(InitParameters parameters)
        {
            Assigner = new MeterDataManagerAssigner();
        }
    }
}
