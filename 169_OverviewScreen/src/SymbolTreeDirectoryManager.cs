/*
 * Builds the application's connected assigner. The base receives the router location, component
 * type, host network info, and control and function dictionary sizes read through
 * AssignerDictionarySizeManager. It also receives an optional latency manager and two client
 * definitions. The constructor then attaches a dictionary size manager and routes default control
 * messages and assigner status events to the status bar. IReportsAssignerDictionarySizes is
 * answered by delegating to the base methods.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkUtils;

namespace OverviewScreen
{
    /// <summary>
    /// This class basically represents the top level data object.
    /// Everything begins here.
    /// </summary>
    public class SymbolTreeDirectoryManager : ConnectedAssigner, IReportsAssignerDictionarySizes
    {

        /// <summary>
        /// Default constructor sets up the network parameters. 
        /// Note that the dictionary sizes are fetched from the ini file, if they are there.
        /// If not it will invent some sensible values.
        /// </summary>
        public SymbolTreeDirectoryManager()
            : base(
            ServerLocation.RouterB,
            ComponentType.Assigner,
            Singleton<HostNetworkInfo>.Instance,
            AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                ? new AssignerLatencyManager(AssignerLatencyMode.CoPro)
                : null,
            true,
            false,
            true,
            new[]
            {
                new ClientCreationInfo
                {
                    // Two clients are created: the process assigner state over shared memory and
                    // the assigner over RouterA. The latency manager above uses CoPro mode only on
                    // a console, or when pretending to be on one; otherwise null is passed.
                    ServerLocation = ServerLocation.SharedMemory,
                    ServerNetworkComponentType = NetworkComponentType.ProcessAssignerState
                },
                new ClientCreationInfo
                {
                    ServerLocation = ServerLocation.RouterA,
                    ServerNetworkComponentType = NetworkComponentType.Assigner
                }
            }
        )
        {
            // The manager is given this instance, so it is created only after the base constructor
            // has finished.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs msgEventArgs)
        {
            StatusBar.SendMessage(msgEventArgs);
        }

        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        #region IReportsAssignerDictionarySizes Implementation

        /// <summary>
        /// The explicit implementation calls the class's own accessible GetControlDictionarySize,
        /// not itself, so there is no recursion. The same holds for the function size below.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
        #endregion

    }
}
