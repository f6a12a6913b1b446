/*
 * Sets up the control surface's networked assigner. The base constructor gets this app's server
 * location and component type, two dictionary sizes, an optional latency manager and client links
 * to the Liveos, LiveMu and LiveClassicSysCon servers. The constructor then attaches a
 * dictionary-size manager, a status-bar message display and a status-event handler. The interface
 * members expose the base class's dictionary sizes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik;
using System;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.TempestUtils;

namespace ControlSurface
{
    public class FormFactory
        : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        readonly AssignerDictionarySizeManager dictionarySizeManager;

        public FormFactory()
            : base(ServerLocation.LiveControlSurfaceApp, ComponentType.LiveControlSurfaceApp, Singleton<HostNetworkInfo>.Instance, 
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), 
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    ? new AssignerLatencyManager(AssignerLatencyMode.DontCare) : null,
                hasStorage: true, isServer: false, sendInfoToUser: true, 
                clients: new[] 
                { 
                    new ClientCreationInfo { ServerLocation = ServerLocation.Liveos, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.Liveos }, 
                    new ClientCreationInfo { ServerLocation = ServerLocation.LiveMu, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.Mu }, 
                    new ClientCreationInfo { ServerLocation = ServerLocation.LiveClassicSysCon, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.SysCon } 
                })
        {
            // Runs after the base constructor, so the object handed in is already fully built as a
            // ConnectedAssigner.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            // Every assigner status message is passed unchanged to the status bar by
            // OnAssignerStatus.
            AssignerStatusEvent += new EventHandler<MsgEventArgs>(OnAssignerStatus);
        }
        static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        /// <summary>
        /// The explicit implementation makes these sizes reachable only through the interface, and
        /// each simply returns the base class's value.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return base.GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return base.GetFunctionDictionarySize();
        }
    }
}
