using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLatencyManagerLib;

namespace PRIRORA.FrontPanel
{
	public class FrontPanelAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
	{
		private readonly AssignerDictionarySizeManager m_dictionarySizeManager;

		/// <summary>
		/// Acts as server to the panel and as client to four stacks; a latency manager is created
		/// only on, or pretending to be on, a console.
		/// </summary>
		public FrontPanelAssigner()
			: base(ServerLocation.FrontPanel, ComponentType.FrontPanel,
				Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
				AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManagerLib.AssignerLatencyManager() : null,
				startServer: true, serverHasTcpEndpoint: true, createSyncContextForServer: true, clientInfo: new ClientCreationInfo[]
				{
					new ClientCreationInfo { ServerLocation = ServerLocation.AudioServer, ServerNetworkComponentType = NetworkComponentType.LiveAudioServer },
					new ClientCreationInfo { ServerLocation = ServerLocation.ControlSurface, ServerNetworkComponentType = NetworkComponentType.LiveControlSurface },
					new ClientCreationInfo { ServerLocation = ServerLocation.OverviewScreen, ServerNetworkComponentType = NetworkComponentType.LiveOverviewScreen },
					new ClientCreationInfo { ServerLocation = ServerLocation.TabletBridge, ServerNetworkComponentType = NetworkComponentType.LiveTabletBridge }
				})
		{
			// Created after the base constructor so the manager can read this assigner's
			// dictionaries.
			m_dictionarySizeManager = new AssignerDictionarySizeManager(this);
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
			// Assigner status messages are forwarded to the status bar for the life of this
			// object.
			AssignerStatusEvent += HandleAssignerStatusEvent;
		}

		public FrontPanelConnectivityFunctions FrontPanelConnectivity { get; set; }

		/// <summary>
		/// The front panel's connectivity functions, following this assigner's client of the
		/// audio server (its local server), and its list of remote audio servers.
		/// </summary>
		public void InitConnectivity()
		{
			FrontPanelConnectivity = new FrontPanelConnectivityFunctions(ClientForServerLocation(ServerLocation.AudioServer));
			new RemoteServerConnectivity();
		}

		private static void HandleAssignerStatusEvent(object sender, MsgEventArgs e)
		{
			StatusBar.SendMessage(e);
		}

		/// <summary>
		/// This is part of the IReportsAssignerDictionarySizes interface. The object being interacted with is
		/// a class held inside the assigner that is publicly accessible. Why not just make that class
		/// publicly accessible?
		/// </summary>
		/// <returns></returns>
		public int GetControlDictionarySize()
		{
			// The explicit interface cast reaches internals that are not public on this class.
			return ((IAssignerInternals)this).GetControlDictionarySize();
		}

		/// <summary>
		/// This is part of the IReportsAssignerDictionarySizes interface. The object being interacted with is
		/// a class held inside the assigner that is publicly accessible. Why not just make that class
		/// publicly accessible?
		/// </summary>
		/// <returns></returns>
		public int GetFunctionDictionarySize()
		{
			return ((IAssignerInternals)this).GetFunctionDictionarySize();
		}
	}
}
