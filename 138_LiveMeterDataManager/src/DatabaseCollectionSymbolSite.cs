using PRIRORA.AssignerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.MeterDataManager;

namespace LiveMeterDataManager
{
	/// <summary>
	/// Class used for initialisation of the application.
	/// </summary>
	class DatabaseCollectionSymbolSite : PriroraConsoleApp
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DatabaseCollectionSymbolSite()
		{
		}

		/// <summary>
		/// Dictate the order of commands and the commands themselves 
		/// to only a handful of what should be done.
		/// </summary>
		protected override void ConfigureInitOrder()
		{
			// do all the default stuff 
			base.ConfigureInitOrder();

			// add the application's own commands to the main section
			this.UncheckSelection(this.GetConsoleAppMainInitSection());
		}

		/// <summary>
		/// Sets the parameters that control  
		/// which initialization commands are called.
		/// </summary>
		protected override void ConfigureInitParameters()
		{
			// call inherited
			base.ConfigureInitParameters();

			// enable telnet access control on this application
			InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

			// set the telnet prompt and port
			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2327);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

			// Network adapter detection is limited to the Gas scope.
			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.Gas);

			// for adding to network database
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MeterDataManagerClient);

			// for adding to system start sequencer
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

			// 314572800 bytes is 300 MiB (300 × 1048576), the upper memory limit.
			long maximumMemoryUse = 314572800L;
			// 262144000 bytes is 250 MiB; it stays below the maximum so the high level is reached
			// first.
			long highMemoryUse = 262144000L;
			// 85% of the high level: 262144000 × 0.85 = 222822400 bytes (about 212.5 MiB),
			// truncated to a whole byte count.
			long normalMemoryUse = (long)(highMemoryUse * 0.85);

			InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
		}

		#region Other methods

		/// <summary>
		/// Adds the application's own commands to the <paramref name="activeSession" /> section, so that they are executed by the 
		/// initialization manager.
		/// </summary>
		/// <param name="activeSession">The section element to which commands should be added.</param>
		private void UncheckSelection(InitSection activeSession)
		{
			// AddLast appends, so these steps run in this order after the default main-section
			// commands: assigner, then clients manager, then network group settings.
			activeSession.AddLast(CreateInitElement("Assigner", IncreaseProject));

			activeSession.AddLast(CreateInitElement("MeterDataServiceClientsManager", ChangeMemory));

			activeSession.AddLast(CreateInitElement("Configure Network Group Settings", SortPackage));
        }

        private void ChangeMemory(InitParameters activeSession)
        {
			var meterDataManager = Singleton<MeterDataServiceClientsManager>.Instance;
        }

		/// <summary>
		/// Configure how this component is resolved within the network group.
		/// </summary>
		/// <param name="activeSession">Init parameters.</param>
		private void SortPackage(InitParameters activeSession)
		{
			// Ranks A and D are the ones named here, and the same two ranks are tested below.
			NetworkConnectionManager.Instance.SetResolveComponentUsingNetworkGroup(NetworkComponentType.MeterDataManagerClient, MachineRank.A, MachineRank.D);

			// The endpoint master is set only on machines whose own rank is A or D; on any other
			// rank only the resolve setting applies.
			if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.A || NetworkGroupManager.Instance.GetMachineRank() == MachineRank.D)
			{
				NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.MeterDataManagerClient, NetworkComponentType.Gateway);
			}
		}
        #endregion

        private void IncreaseProject(InitParameters activeSession)
        {
            Assigner = new MeterDataManagerAssigner();
        }
    }
}
