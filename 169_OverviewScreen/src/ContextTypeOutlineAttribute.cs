/*
 * Configures an assigner that runs as a network-located server with a synch server and two
 * clients: one to the local server and one to the master remote control. Dictionaries are neither
 * updated nor connected automatically at construction. After the base constructor runs, a size
 * manager is bound to the instance and every assigner status message is forwarded to the status
 * bar. The dictionary size queries are answered by routing through the IAssignerInternals view of
 * this same object.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    


    public class ContextTypeOutlineAttribute : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        

        private readonly AssignerDictionarySizeManager dictionarySizes;

        

        /// <summary>
        /// Control and function dictionary sizes are read from the ini file before the base
        /// constructor runs. A latency manager that captures latency info is created only when
        /// running on a console or pretending to be; otherwise null is passed.
        /// </summary>
        public ContextTypeOutlineAttribute()
            : base(ServerLocation.Network, 
                ComponentType.Assigner, 
                Singleton<HostNetworkInfo>.Instance,
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) ? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager(AssignerLatencyMode.CaptureLatencyInfo) : null,
                createSynchServer: true,
                autoUpdateDictionariesAndConnect: false,
                addToConnectionsDisplay: true,
                clientCreationInfo: new List<ClientCreationInfo>
                {
                    new ClientCreationInfo
                    {
                        ServerLocation = ServerLocation.Local,
                        ServerNetworkComponentType = NetworkComponentType.Server,
                    },
                    new ClientCreationInfo
                    {
                        ServerLocation = ServerLocation.Master,
                        ServerNetworkComponentType = NetworkComponentType.RemoteControl
                    }
                })
        {
            // Created after base construction because it takes this fully built assigner.
            dictionarySizes = new AssignerDictionarySizeManager(this);

            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // LoadTextFile is static, so the handler holds no reference back to this instance.
            AssignerStatusEvent += LoadTextFile;
        }

        private static void LoadTextFile(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        #region IReportsAssignerDictionarySizes Members

        public int GetControlDictionarySize()
        {
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }

        #endregion
    }
}
