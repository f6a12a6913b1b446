/*
 * Configures a console application by extending the initialization of its base class. It appends
 * two steps to the main init section: the first builds a forwarder, and the second builds the
 * assigner. It also registers named parameters that the base init steps read, covering telnet and
 * console settings, adapter detection, discovery component types, start-sequencer registration and
 * memory thresholds.
 */
namespace LiveMeterDataManager
{
    using MeterDataManager;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkUtils;
    using PRIRORA.AssignerLib;
    using PRIRORA.RalneRen.AppInit;
    using PRIRORA.TalbeVik;

    /// <summary>
    /// The Main class for the Live Meter Data Manager
    /// </summary>
    class LiveMeterDataManagerApp : PriroraConsoleApp
    {
        /// <summary>
        /// Shared between the two init steps, and null until the forwarder step has run.
        /// </summary>
        static MeterDataForwarder forwarders;

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            var lst = GetConsoleAppMainInitSection();
            lst.AddLast(CreateInitElement("Meter Data Forwarder", (__) => { forwarders = new MeterDataForwarder(); }));
            // Added after the forwarder step, so the forwarder already exists when CreateAssigner
            // runs.
            lst.AddLast(CreateInitElement("Assigner", CreateAssigner));

        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
            // Detect Network Adapters
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllRelevantAdapters);
            // The flags are combined with a bitwise OR, so discovery covers all three component
            // types.
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.GroupedMeters | NetworkComponentType.MeterDataSourceConfiguration | NetworkComponentType.GroupedData);
            // Register With System Start Sequencer
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);
            
            // Garbage Test Parameters
            const long sixHundredMB = 314572800L;
            const long fiveHundredMB = 262144000L;
            // Normal use is 85% of the high threshold: 262144000 × 0.85 = 222822400 bytes, and the
            // cast to long truncates any fraction.
            const long fourHundredtyMB = (long)(fiveHundredMB * 0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", sixHundredMB); 
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", fiveHundredMB);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", fourHundredtyMB);
        }

        void CreateAssigner(InitParameters __)
        {
            // Depends on the forwarder step having set forwarders first.
            Assigner = new MeterDataManagerAssigner(forwarders);
        }
    }
}
