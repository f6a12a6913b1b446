/*
 * Configures a console application by supplying init parameters for telnet, network detection,
 * start-sequencer registration and memory limits, and by appending two init elements to the main
 * init section. The first element creates a MeterDataForwarder and stores it in a static field.
 * The second wraps that forwarder in a MeterDataManagerAssigner and stores the result in the
 * inherited Assigner property, so the forwarder must exist before the second element runs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;


namespace LiveMeterDataManager {
    class VectorContextConditionSet : PriroraConsoleApp {

        /// <summary>
        /// Shared between the two init elements and null until the forwarder element has run.
        /// </summary>
        static MeterDataForwarder nextHandler;

        public VectorContextConditionSet() { }

        protected override void ConfigureInitOrder() {
            base.ConfigureInitOrder();
            // Runs after the base ordering, so the two elements go behind any elements already in
            // the main section.
            SortResource(GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters() {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.External);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.EMS);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "EvteZo.LiveMeterDataManager");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // GarbageTest behavior.
            long maximumMemoryUse = 300L * 1024 * 1024;                   // Must never exceed a memory load equal to this.
            long highMemoryUse = 250L * 1024 * 1024;                      // Go into cleaning mode, removing objects with high priority, when the memory use has exceeded this amount.
            // Worked value: 0.85 of 262,144,000 bytes (250 MiB) is 222,822,400 bytes, and the cast
            // drops any fraction.
            long normalMemoryUse = (long)(highMemoryUse * 0.85);       // Go into cleaning mode, removing objects with normal priority, when the memory use has exceeded this amount.

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
        }

        void SortResource(InitSection wrapperLength) {

            wrapperLength.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(delegate (InitParameters parameters) {
                nextHandler = new MeterDataForwarder();
            })));

            // Added after the forwarder element because FindServer reads nextHandler, so reversing
            // the order would pass null to the assigner.
            wrapperLength.AddLast(CreateInitElement("Assigner", new InitElementImpl(FindServer)));
        }

        void FindServer(InitParameters wrapperLength) {
            Assigner = new MeterDataManagerAssigner(nextHandler);
        }
    }
}
