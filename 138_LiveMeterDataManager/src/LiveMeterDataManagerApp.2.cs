/*
 * Sets up the console application that hosts the live meter data manager. ConfigureInitParameters
 * registers default values under dotted keys. ConfigureInitOrder appends three steps to the main
 * init section once the base class has built its order. Those steps run in the order added: the
 * assigner is created, the MeterDataServiceClientsManager singleton is forced into existence, and
 * then network group resolution is configured.
 */
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace LiveMeterDataManager
{
    class LiveMeterDataManagerApp : PriroraConsoleApp
    {
        public LiveMeterDataManagerApp()
            : base()
        {
        }

        protected override void ConfigureInitOrder()
        {
            // Called first so the base order is in place before the three elements are appended to
            // the end of the main section.
            base.ConfigureInitOrder();
            this.AddInitElements(this.GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters()
        {
            // Base defaults are registered first, and the entries below add to them.
            base.ConfigureInitParameters();
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.LOCAL_MACHINE);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.COMPONENT_LIVE_METER_DATA_MANAGER);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // The memory thresholds are in bytes, so 300 * 1024 * 1024 gives 314,572,800.
            long GARBAGE_TEST_MAXIMUM_MEMORY_USE = 300 * 1024 * 1024; // 300MB
            long GARBAGE_TEST_HIGH_MEMORY_USE = 250 * 1024 * 1024;   // 250MB
            // 262,144,000 * 0.85 gives 222,822,400, and the cast drops any fraction, which here is
            // none.
            long GARBAGE_TEST_NORMAL_MEMORY_USE = (long)(GARBAGE_TEST_HIGH_MEMORY_USE * 0.85); // 85% of HM
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", GARBAGE_TEST_MAXIMUM_MEMORY_USE);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", GARBAGE_TEST_HIGH_MEMORY_USE);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", GARBAGE_TEST_NORMAL_MEMORY_USE);
        }

        /// <summary>
        /// Each AddLast appends, so these steps run in the listed order after the section's earlier
        /// elements.
        /// </summary>
        private void AddInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Assigner", this.SetAssigner)); // set assigner
            initSection.AddLast(CreateInitElement("MeterDataServiceClientsManager", new InitElementImpl(initParameters =>
            {
                // Reading Instance only forces the singleton to be created during init, and the
                // value is discarded.
                _ = Singleton<MeterDataServiceClientsManager>.Instance;
            })));
            initSection.AddLast(CreateInitElement("Configure Network Group Settings", this.ConfigureNetworkGroupSettings));
        }

        private void ConfigureNetworkGroupSettings(InitParameters initParameters)
        {
            // Components of this type are resolved through the network group for ranks A and B.
            NetworkConnectionManager.Instance.SetResolveComponentUsingNetworkGroup(NetworkComponentType.COMPONENT_LIVE_METER_DATA_MANAGER, new MachineRank[] { MachineRank.RANK_A, MachineRank.RANK_B });
            // Only a rank A or B machine makes the meter data manager the endpoint master for this
            // component, and other ranks skip this step.
            if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.RANK_A || NetworkGroupManager.Instance.GetMachineRank() == MachineRank.RANK_B)
            {
                NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.COMPONENT_LIVE_METER_DATA_MANAGER, NetworkComponentType.COMPONENT_METER_DATA_MANAGER);
            }
        }

        /// <summary>
        /// Runs as the first added step, so Assigner is set before the later steps run.
        /// </summary>
        private void SetAssigner(InitParameters initParameters)
        {
            this.Assigner = new MeterDataManagerAssigner();
        }
    }
}
