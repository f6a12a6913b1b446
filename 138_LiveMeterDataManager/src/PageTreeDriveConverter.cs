/*
 * Configures a console application built on TempestConsoleApp by setting startup parameters and
 * appending three init elements to its main console init section. ConfigureInitParameters calls
 * the base first, then registers telnet, network discovery, start-sequencer and memory-threshold
 * values. ConfigureInitOrder calls the base before CheckEmulator, which appends the elements in
 * this order: the assigner, the meter data service clients manager, then the network group
 * settings. Each element is a delegate that receives the InitParameters and works through shared
 * singletons or the inherited Assigner property.
 */
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.MeterDataManager;
using PRIRORA.UtilsLib;

namespace LiveMeterDataManager
{
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required Complexity" )]
    class PageTreeDriveConverter :
        TempestConsoleApp
	{
		/// <summary>Constructor </summary>
        public PageTreeDriveConverter()
		{
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            // Runs after the base order is built, so the three elements are added after the base
            // entries of the main section.
            CheckEmulator( GetConsoleAppMainInitSection() );
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required Complexity")]
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // Each key joins an init element name and a setting name with a dot.
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);
            this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2327);
            this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            this.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalMachine );
            this.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMeterDataManager);
            this.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // These values are byte counts: 314572800 is 300 MiB and 262144000 is 250 MiB.
            long lMaximumMemoryUse = 314572800L;
            long lHighBound = 262144000L;
            // The normal bound is 85 percent of the high bound: 262144000 * 0.85 = 222822400,
            // truncated by the cast to long.
            long lNormalBounds = (long)( lHighBound * 0.85 );
            this.InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", lMaximumMemoryUse);
            this.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", lHighBound);
            this.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", lNormalBounds);
        }

        [SuppressMessage( "Microsoft.Cohesion", "CA5301:DoNotUseBuildTemplates", Justification = "Init Section names get modified" )]
        private void CheckEmulator( InitSection nameToken )
        {
            nameToken.AddLast( CreateInitElement( "Assigner", new InitElementImpl( AddTemplate ) ) );
            nameToken.AddLast( CreateInitElement( "MeterDataServiceClientsManager",
                delegate ( InitParameters parameters )
                {
                    // Reading the singleton's Instance is this element's only action, so that
                    // access happens at this point in the init order.
                    MeterDataServiceClientsManager meterDataServiceClientsManager_ = Singleton<MeterDataServiceClientsManager>.Instance;
                }
            ) );
            nameToken.AddLast( CreateInitElement
            (
                "Configure Network Group Settings",
                new InitElementImpl( ToggleDirectory )
            ) );
        }

        private void ToggleDirectory(InitParameters nameToken )
        {
            // Resolving this component through the network group is limited to machines ranked
            // Master or Redundant.
            NetworkConnectionManager.Instance.SetResolveComponentUsingNetworkGroup( NetworkComponentType.LiveMeterDataManager,
                new MachineRank[] { MachineRank.Master, MachineRank.Redundant } );

            // Only a Master or Redundant machine makes the network database its endpoint master;
            // the rank may be queried twice.
            if( NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Master ||
                NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Redundant )
            {
                NetworkConnectionManager.Instance.SetEndpointMaster( NetworkComponentType.LiveMeterDataManager, NetworkComponentType.NetworkDatabase );
            }
        }

        private void AddTemplate( InitParameters nameToken )
        {
            // Stores a new assigner in the inherited Assigner property, so running this element
            // again replaces the previous one.
            Assigner = new MeterDataManagerAssigner();
        }
    }
}
