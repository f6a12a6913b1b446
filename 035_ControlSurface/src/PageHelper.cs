/*
 * Builds the control surface's networked assigner. The base constructor takes the control and
 * function dictionary sizes from the ini file. It creates a latency manager only when running on,
 * or pretending to be on, a console. It enables ownership, does not act as server by itself, and
 * reconnects automatically as a client of the Controller, ProcessorNode1 and Driver. After that,
 * the body attaches a dictionary-size manager, status-bar message display and status-event
 * forwarding. PartitionManager's "Assigner" init step creates it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.TalbeVik;


namespace ControlSurface
{
  public class PageHelper : ConnectedAssigner, IReportsAssignerDictionarySizes
  {
    private readonly AssignerDictionarySizeManager m_assignerDictionarySizeManager;
    public PageHelper() : base(ServerLocation.ControlSurface,
                                ComponentType.ControlSurface,
                                Singleton<HostNetworkInfo>.Instance,
                                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                                ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.Normal) : null,
                                enableOwnership: true,
                                autoActAsServer: false,
                                autoReconnectAssignerServer: true,
                                clientCreationInfos: new ClientCreationInfo[]{new ClientCreationInfo { ServerLocation = ServerLocation.Controller, ServerNetworkComponentType = NetworkComponentType.Controller }
                                ,new ClientCreationInfo { ServerLocation = ServerLocation.ProcessorNode1, ServerNetworkComponentType = NetworkComponentType.ProcessorNode }
                                ,new ClientCreationInfo { ServerLocation = ServerLocation.Driver, ServerNetworkComponentType = NetworkComponentType.Driver }
                                })
    {
      // The size manager receives this object as its IReportsAssignerDictionarySizes source, so
      // the two size getters below feed it.
      m_assignerDictionarySizeManager = new AssignerDictionarySizeManager(this);

      AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

      // The handler is static and keeps no state. Every assigner status message is passed through
      // unchanged to the status bar.
      AssignerStatusEvent += OnAssignerStatusEvent;
    }

    private static void OnAssignerStatusEvent(object sender, MsgEventArgs e)
    {
      StatusBar.SendMessage(e);
    }

    /// <summary>
    /// Both getters call through this object's IAssignerInternals view to expose the sizes via
    /// IReportsAssignerDictionarySizes.
    /// </summary>
    public int GetControlDictionarySize()
    {
      return ((IAssignerInternals)this).GetControlDictionarySize();
    }

    public int GetFunctionDictionarySize()
    {
      return ((IAssignerInternals)this).GetFunctionDictionarySize();
    }

  }
}
