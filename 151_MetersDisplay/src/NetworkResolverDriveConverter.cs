/*
 * Sets up the meter display's connection to the assigner network as a Screen-located MeterDisplay
 * component. Its two clients connect to a Master-located mixer-connected computer and a
 * Screen-located remote-control server. Dictionary sizes come from the ini file. A control-only
 * latency manager is used only when running on a console or pretending to. Assigner status
 * messages are routed to the status bar, and the size getters expose the base class's internal
 * dictionary sizes.
 */
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class NetworkResolverDriveConverter : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager lastValues;

        public NetworkResolverDriveConverter() : base(
                ServerLocation.Screen,
                ComponentType.MeterDisplay,
                Singleton<HostNetworkInfo>.Instance,
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    ? new AssignerLatencyManager(AssignerLatencyMode.ControlOnly)
                    : null,
                false, false, true, new []
                {
                    new ClientCreationInfo {ServerLocation = ServerLocation.Master, ServerNetworkComponentType = NetworkComponentType.TheGLUXComputerConnectedToTheDigitalMixer},
                    new ClientCreationInfo {ServerLocation = ServerLocation.Screen, ServerNetworkComponentType = NetworkComponentType.SigmaServer_RemoteControl},
                })
        {
            lastValues = new AssignerDictionarySizeManager(this);
            // Makes the status bar the default display for assigner control messages.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Forwards each assigner status event straight to the status bar.
            AssignerStatusEvent += (_, e) => StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // Reads the size through the IAssignerInternals implementation of the base class.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            // Like GetControlDictionarySize, this goes through the IAssignerInternals cast.
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }

    }
}
