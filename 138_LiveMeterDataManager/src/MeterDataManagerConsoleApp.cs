/*
 * Configures a console app built on TempestConsoleApp for the live meter data manager. It
 * registers start-up parameters for telnet access, network adapter detection, network database
 * discovery, start sequencer registration and memory thresholds. It then appends two init elements
 * to the main init section: the first builds a static MeterDataForwarder, and the second wraps
 * that forwarder in a MeterDataManagerAssigner, so they must run in that order.
 */
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataManager;
using PRIRORA.TempestAppInit;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkDatabaseLib;

namespace LiveMeterDataManager
{
    class MeterDataManagerConsoleApp : TempestConsoleApp
    {
        static MeterDataForwarder meterDataForwarder;

        public MeterDataManagerConsoleApp()
        {
        }

        protected override void ConfigureInitOrder()
        {
            // Calling the base first keeps its init order in place before the elements here are
            // appended after it.
            base.ConfigureInitOrder();
            AddMainInitElements(GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMeterDataManager);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // Thresholds are in bytes: 300L << 20 is 300 MiB, or 314,572,800 bytes, and the L
            // suffix makes it a long to match the parameter type.
            var maximumMemoryUse = 300L << 20;
            var highMemoryUse = 250L << 20;
            // Normal use is 85% of the high mark: 262,144,000 × 0.85 = 222,822,400 bytes, with the
            // cast truncating any fraction.
            var normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        private void AddMainInitElements(InitSection section)
        {
            // AddLast places this ahead of the Assigner element, and CreateAssigner reads
            // meterDataForwarder, which stays null until this lambda has run.
            section.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(parameters => { meterDataForwarder = new MeterDataForwarder(); })));
            section.AddLast(CreateInitElement("Assigner", new InitElementImpl(CreateAssigner)));
        }

        private void CreateAssigner(InitParameters parameters)
        {
            Assigner = new MeterDataManagerAssigner(meterDataForwarder);
        }
    }
}
