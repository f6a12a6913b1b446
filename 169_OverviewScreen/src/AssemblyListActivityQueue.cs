/*
 * Builds the application's assigner as a stand-alone live-rack component that also connects as a
 * client to two network servers. The dictionary sizes come from the ini file before construction.
 * A latency manager is created only on a real or pretended console. Assigner status events are
 * forwarded to the status bar, and the two size getters pass through to the assigner's internal
 * interface.
 */
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.AssignerLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace OverviewScreen
{
    public class AssemblyListActivityQueue : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        readonly AssignerDictionarySizeManager namesInstance;

        /// <summary>
        /// The latency manager argument is null off a console, so off a console the base runs
        /// without latency management.
        /// </summary>
        public AssemblyListActivityQueue()
            : base(
                  ServerLocation.StandAlone,
                  ComponentType.LiveRack,
                  Singleton<HostNetworkInfo>.Instance,
                  AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                  AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                  ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                      ? new AssignerLatencyManager(AssignerLatencyMode.TryToMaintainContentUpdateRate)
                      : null,
                  true,
                  false,
                  true,
                  new[]
                  {
                      new ClientCreationInfo
                      {
                          // Two entries are passed: a municipality-located overview screen server
                          // and a provincial key pruner server.
                          ServerLocation = ServerLocation.Municipality,
                          ServerNetworkComponentType = NetworkComponentType.NetworkOverviewScreen
                      },
                      new ClientCreationInfo
                      {
                          ServerLocation = ServerLocation.Provincial,
                          ServerNetworkComponentType = NetworkComponentType.KeyPruner
                      }
                  }
              )
        {
            // Passes this assigner to the size manager, so the constructor's base call has already
            // completed when it runs.
            namesInstance = new AssignerDictionarySizeManager(this);
            // Makes the status bar the default message display for assigner controls created after
            // this point.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += AssignerStatus_OnAssignerStatusEvent;
        }

        /// <summary>
        /// Static, so the handler holds no reference to this instance, and the event arguments go
        /// to the status bar unchanged.
        /// </summary>
        static void AssignerStatus_OnAssignerStatusEvent(object queryHeader, MsgEventArgs currentKeywords)
            => StatusBar.SendMessage(currentKeywords);

        /// <summary>
        /// The cast dispatches to the IAssignerInternals implementation instead of calling back
        /// into this method.
        /// </summary>
        public int GetControlDictionarySize()
            => ((IAssignerInternals)this).GetControlDictionarySize();

        public int GetFunctionDictionarySize()
            => ((IAssignerInternals)this).GetFunctionDictionarySize();
    }
}
