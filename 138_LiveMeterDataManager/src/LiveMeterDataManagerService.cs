/*
 * Configures a console service on top of PriroraConsoleApp: it registers init parameters for
 * telnet, network database discovery, start-sequencer registration and memory limits, then appends
 * two init steps to the main console init section. The first step creates the static
 * MeterDataForwarder, and the second wraps that forwarder in a MeterDataManagerAssigner stored in
 * Assigner, so the two steps must run in that order.
 */
using System.IO.Compression;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using MeterDataManager;
using PRIRORA.TalbeVik;
using System.IO.Ports;
using PRIRORA.RalneRen.AppInit;

namespace LiveMeterDataManager
{
    class LiveMeterDataManagerService : PriroraConsoleApp
    {
        /// <summary>
        /// Static and written only by the "Meter Data Forwarder" init step, then read by
        /// InitAssigner; it stays null until that step has run.
        /// </summary>
        static MeterDataForwarder meterDataForwarder;

        public LiveMeterDataManagerService()
            : base()
        {
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is configured first, and the two steps below are then added with
            // AddLast behind whatever the base main section already holds.
            base.ConfigureInitOrder();

            AddMainInitElements(GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // Parameters for the "Init telnet and post start message" init step
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

            // Parameters for the "Initialize Network Database Discoverer" init step
            InitParameters.AddParameter<PRIRORA.NetworkUtils.DetectionScope>("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.DetectionScope.LocalSubnetOnly);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.AppTcp | NetworkComponentType.DataLineMonitoring);

            // Parameters for the "Register process with the System Start Sequencer" init step
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // The memory values are in bytes: 300 MiB is 314,572,800, and the high and normal
            // values below are 250 MiB and 200 MiB.
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", (long)300 * 1024 * 1024);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", (long)250 * 1024 * 1024);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", (long)200 * 1024 * 1024);
        }

        private void AddMainInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(
                delegate(InitParameters parameters)
                {
                    meterDataForwarder = new MeterDataForwarder();
                })));
            // Placed after the forwarder step so that meterDataForwarder is already set when
            // InitAssigner passes it to the assigner.
            section.AddLast(CreateInitElement("Assigner", new InitElementImpl(InitAssigner)));
        }

        void InitAssigner(InitParameters parameters)
        {
            Assigner = new MeterDataManagerAssigner(meterDataForwarder);
        }
    }
}
