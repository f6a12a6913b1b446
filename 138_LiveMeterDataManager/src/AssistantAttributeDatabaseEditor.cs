/*
 * Configures a console application whose init sequence creates one MeterDataForwarder and then
 * builds a MeterDataManagerAssigner around it. ConfigureInitParameters sets named defaults for
 * telnet, adapter detection, database discovery, start-sequencer registration and memory
 * thresholds. ConfigureInitOrder appends two elements to the main init section. The forwarder is
 * kept in a static field so that the later Assigner element can read it.
 */
using MeterDataManager;
using PRIRORA.AssignerLib;
using DetectionScope = PRIRORA.NetworkUtils.DetectionScope;
using PRIRORA.RalneRen.AppInit;
using NetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType;
using PRIRORA.TalbeVik;

namespace LiveMeterDataManager
{
    internal class AssistantAttributeDatabaseEditor : PriroraConsoleApp
    {
        /// <summary>
        /// Written by the first init element and read by the second; it is null until the forwarder
        /// element has run.
        /// </summary>
        private static MeterDataForwarder timerHandle;

        public AssistantAttributeDatabaseEditor()
        {
        }
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            GenerateProject(GetConsoleAppMainInitSection());
        }
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalComputer);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.HistoryDatabases);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // The leading cast makes the multiplication use long arithmetic; 200 MiB plus 100 MiB
            // gives 314572800 bytes.
            long maxMemory = (long)200 * 1024 * 1024 + 100 * 1024 * 1024;      //300mb
            long highMemory = (long)250 * 1024 * 1024;                         //250mb
            // 262144000 bytes times 0.85 gives 222822400 bytes, and the cast truncates the result
            // to a long.
            long normalMemory = (long)(highMemory * 0.85);                     //212mb

            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maxMemory);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemory);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemory);
        }
        private void GenerateProject(InitSection currentList)
        {
            currentList.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(delegate {
                timerHandle = new MeterDataForwarder();
            })));
            // This element must stay after the forwarder element, because ToggleCommand passes
            // timerHandle to the assigner.
            currentList.AddLast(CreateInitElement("Assigner", new InitElementImpl(ToggleCommand)));
        }
        private void ToggleCommand(InitParameters initParameters)
        {
            Assigner = new MeterDataManagerAssigner(timerHandle);
        }
    }
}
