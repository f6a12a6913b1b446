/*
 * Builds the control surface's networked assigner. The base class receives dictionary sizes read
 * from the ini file and three client links, to the local control surface, the engine manager and
 * the assigner collection. The constructor also routes assigner status messages to the status bar.
 * The two size queries required by IReportsAssignerDictionarySizes are passed straight to the
 * inherited methods.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.TalbeVik;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.Severity;

namespace ControlSurface
{
    public class AssemblyCollection : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        /// <summary>
        /// Created only after base construction, with this instance, which implements
        /// IReportsAssignerDictionarySizes.
        /// </summary>
        readonly AssignerDictionarySizeManager nextFilter;

        /// <summary>
        /// A latency manager in Simulation mode is passed only when running on a console or
        /// pretending to. Otherwise the base class receives null.
        /// </summary>
        public AssemblyCollection()
            : base(ServerLocation.ControlSurface,
            ComponentType.ControlSurface, 
            Singleton<HostNetworkInfo>.Instance,
            AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) ? new AssignerLatencyManager(AssignerLatencyMode.Simulation) : null, 
            autoStartAssignerThreads: true, 
            getTileData: false, 
            supportPackets: true,
            clientCreationInfos: new[]
                                {
                                    new ClientCreationInfo
                                    { ServerLocation = ServerLocation.Local, ServerNetworkComponentType = NetworkComponentType.ControlSurface },
                                    new ClientCreationInfo
                                    { ServerLocation = ServerLocation.EngineManager, ServerNetworkComponentType = NetworkComponentType.EngineManager },
                                    new ClientCreationInfo
                                    { ServerLocation = ServerLocation.AssignerCollection, ServerNetworkComponentType = NetworkComponentType.AssignerCollection }
                                }
            )
        {
            nextFilter = new AssignerDictionarySizeManager(this);
            // This sets the default message display for assigner controls. It is set once per
            // AssemblyCollection construction.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // The handler is static, so it holds no reference to this instance. It only forwards
            // messages to the status bar.
            AssignerStatusEvent += new EventHandler<MsgEventArgs>(SearchBuilder);
        }

        // Pass the messages along to the status bar
        static void SearchBuilder(object parentUri, MsgEventArgs cancelAvailable)
        {
            // FileOptions adds its status bar initialisation step after the step that builds this
            // assigner, so messages raised during construction may arrive before the bar is
            // initialised.
            StatusBar.SendMessage(cancelAvailable);
        }
        
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            // The unqualified call resolves to the inherited method, not to this explicit
            // implementation, so it does not recurse.
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
    }
}
