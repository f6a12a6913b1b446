/*
 * Builds a console application on top of PriroraConsoleApp by adding its own settings to the base
 * parameters and appending two init elements to the base main init section. The forwarder element
 * is queued before the assigner element, because the assigner is built from the static forwarder
 * field that the first element fills in.
 */
using MeterDataManager;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;

namespace LiveMeterDataManager
{
    class LiveMeterDataManagerApp : PriroraConsoleApp
    {
        /// <summary>
        /// Set only by InitMeterDataForwarder and read by InitAssigner; it stays null until the
        /// forwarder element has run.
        /// </summary>
        private static MeterDataForwarder meterDataForwarder;

        public LiveMeterDataManagerApp()
        {
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // Both elements go at the end of the main section, after whatever the base call put
            // there.
            InitSection initSection = GetConsoleAppMainInitSection();

            AddInitElements(initSection);
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.ThisComputerOnly);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MeterDomain);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // The three limits descend: 300, then 250, then 200 MiB, each given in bytes as a
            // long.
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", 314572800L/*1024 * 1024 * 300*/ );
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", 262144000L/*1024 * 1024 * 250*/ );
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", 209715200L					/*1024 * 1024 * 200*/ );
        }

        private void AddInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(InitMeterDataForwarder)));
            initSection.AddLast(CreateInitElement("Assigner", new InitElementImpl(InitAssigner)));
        }

        private void InitAssigner(InitParameters parameters)
        {
            // Reads the static field, so it must run after InitMeterDataForwarder or the assigner
            // gets null.
            Assigner = new MeterDataManagerAssigner(meterDataForwarder);
        }

        private void InitMeterDataForwarder(InitParameters parameters)
        {
            meterDataForwarder = new MeterDataForwarder();
        }
    }
}
