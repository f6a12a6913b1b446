/*
 * Sets up a console application by adding startup parameters for telnet access, network detection,
 * database discovery, start-sequencer registration and memory thresholds. It then appends two init
 * steps to the main init section. The first step creates a MeterDataForwarder and stores it in a
 * static field. The second builds the assigner from that field, so their order matters.
 */
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;

namespace LiveMeterDataManager
{
	internal class TemplateSiteMethodTree : PriroraConsoleApp    
	{       
		private static MeterDataForwarder previousLine;
		
		public TemplateSiteMethodTree()
		{
		}
		
		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();
			// Runs after the base configuration, so the two elements go to the end of the main
			// section as it stands then.
			FormatSolution(GetConsoleAppMainInitSection());
		}


		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();     
			InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);     
			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");   
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LANsNotLoopback);
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Daemon);
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);


			const long MaximumMemoryAllocation = 314572800L;
			const long ExpectedMemoryAllocation = 262144000L;
			// 85% of the expected value, so 262144000 * 0.85 = 222822400 after the cast to long.
			const long CriticalMemoryAllocation = (long)(ExpectedMemoryAllocation * 0.85);
			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", MaximumMemoryAllocation);
		
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", ExpectedMemoryAllocation);		
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", CriticalMemoryAllocation);
		}

		private void FormatSolution(InitSection outputCollection)
		{         
			outputCollection.AddLast(CreateInitElement("Meter Data Forwarder", new InitElementImpl(initParameters => 
				{
					previousLine = new MeterDataForwarder();
				})));
			// Appended after the forwarder element so previousLine is already set when
			// InsertPackage reads it.
			outputCollection.AddLast(CreateInitElement("Assigner", new InitElementImpl(InsertPackage)));
		}
		
		private void InsertPackage(InitParameters outputCollection)
		{
			// previousLine is still null here if the forwarder step has not run.
			Assigner = new MeterDataManagerAssigner(previousLine);
		}
	}
}
