/*
 * Acts as the networked assigner for the meters display component. The base is configured as a
 * local server with dictionary sizes read from the ini file. It gets a latency manager in on-card
 * counter mode only on a console or when pretending to be on one, and null otherwise. It also gets
 * two clients: one to the SelfMix meters display server and one to the OnCardBase on-card meters
 * display server. After base construction the constructor attaches a dictionary size manager, sets
 * the status bar as the default message display and forwards assigner status events to it.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.AssignerControlFactory;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.GUI.Surface;
using PRIRORA.UIFramework.ScreenConfiguration;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.ScreenBroadcast;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.Platform.Configuration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class ImageQueueEditorSerializer : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager m_dictionarySizeManager;

        public ImageQueueEditorSerializer() :
            base(
                ServerLocation.Local,
                ComponentType.MetersDisplay,
                Singleton<HostNetworkInfo>.Instance,
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                    ? new AssignerLatencyManager(AssignerLatencyMode.OnCardCounter)
                    : null),
                false,
                false,
                true,
                new[]
                {
                    // Do not change the ServerLocation or ServerNetworkComponentType
                    new ClientCreationInfo {ServerLocation = ServerLocation.SelfMix, ServerNetworkComponentType = NetworkComponentType.MetersDisplayServer},
                    // Do not change the ServerLocation or ServerNetworkComponentType
                    new ClientCreationInfo {ServerLocation = ServerLocation.OnCardBase, ServerNetworkComponentType = NetworkComponentType.OnCardMetersDisplayServer}
                })
        {
            // Created in the constructor body rather than in the base call, because it needs this
            // instance as its size reporter.
            m_dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Sets the status bar as the default message display for assigner controls.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            // Every assigner status event is passed unchanged to StatusBar.SendMessage.
            AssignerStatusEvent += (sender, e) => StatusBar.SendMessage(e);
        }

        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            // This call resolves to the inherited GetControlDictionarySize, not to this explicit
            // interface member, so it does not recurse.
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            // This call resolves to the inherited GetFunctionDictionarySize, so the interface
            // member just forwards the inherited value.
            return GetFunctionDictionarySize();
        }
    }
}
