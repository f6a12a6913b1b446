/*
 * Sets up the console application's startup by registering default init parameters and appending
 * two init elements to the main init section. The first element stores a new MeterDataForwarder in
 * the static generatorCache field. The second reads that field to build the
 * MeterDataManagerAssigner, so the two must stay in this order. Each override calls its base
 * method first.
 */
using System;
using MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;

namespace LiveMeterDataManager
{
    /// <summary>
    /// The class is responsible for starting the LiveMeterDataManager application.
    /// </summary>
    class MeterDataManagerConsoleApp : PriroraConsoleApp
    {
        /// <summary>
        /// The cached meter data forwarder.
        /// </summary>
        static MeterDataForwarder generatorCache;
        /// <summary>
        /// Creates an instance of <see cref="MeterDataManagerConsoleApp">class MeterDataManagerConsoleApp</see> class.
        /// </summary>
        public MeterDataManagerConsoleApp()
        {
        }

        /// <summary>
        /// Configures the ordering of initialization blocks.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // The main section comes from the base class and is filled here after the base
            // ordering is configured.
            ConfigureMainInitSection(GetConsoleAppMainInitSection());
        }

        /// <summary>
        /// Configures init parameters.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // Each key is prefixed with the name of the init step that reads it.
            InitParameters.AddParameter<String>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter<Int32>("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.Full);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.AmbiorixExpertnet);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // The three memory limits are byte counts that descend from maximum to normal: 300,
            // 250 and 200 MiB (for example, 300 × 1,048,576 = 314,572,800).
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", 314572800L);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", 262144000L);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", 209715200L);
        }

        private void ConfigureMainInitSection(InitSection mainSection)
        {
            // AddLast keeps the insertion order, so the forwarder is created before the assigner
            // element runs.
            mainSection.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(parameters => generatorCache = new MeterDataForwarder())));
            mainSection.AddLast(CreateInitElement("Assigner", new InitElementImpl(CreateAssigner)));
        }

        void CreateAssigner(InitParameters parameters)
        {
            // This reads the forwarder stored by the previous element, so it is null if this
            // element runs first.
            Assigner = new MeterDataManagerAssigner(generatorCache);
        }
    }
}
