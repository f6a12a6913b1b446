/*
 * Sets up the control-surface assigner, which is configured entirely through its base constructor
 * and then forwards its status messages to the status bar. The base receives this component's
 * location and type, the host network info, control and function dictionary sizes read from the
 * ini file, and client entries for the audio, preview and front-panel servers. A latency manager
 * is supplied only when running on a console or pretending to. The two public size methods satisfy
 * IReportsAssignerDictionarySizes by reading the same values through IAssignerInternals.
 */
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.DeviceManagement;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.StatusBarLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.ValdaRio;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using PRIRORA.TempestUtils;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Live;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.UtilsLib;
using System;
using PRIRORA.Communication.Ftdi;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="ControlSurface.ControlSurfaceAssigner" />
    /// </summary>
    public class ControlSurfaceAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        /// <summary>
        /// Defines the <see cref="PRIRORA.TalbeVik.AssignerDictionarySizeManager"/>
        /// </summary>
        private readonly AssignerDictionarySizeManager _assignerDictionarySizeManager;
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlSurfaceAssigner"/> class
        /// </summary>
        public ControlSurfaceAssigner()
            : base(ServerLocation.ControlSurface, ComponentType.ControlSurface,
                   Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                   AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager(AssignerLatencyMode.Normal) : null, true, false, true,
                   new[]
                   {
                       new ClientCreationInfo {ServerLocation = ServerLocation.AudioServer, ServerNetworkComponentType = NetworkComponentType.LiveAudioServer},
                       new ClientCreationInfo {ServerLocation = ServerLocation.PreviewServer, ServerNetworkComponentType = NetworkComponentType.LiveAudioServer},
                       new ClientCreationInfo {ServerLocation = ServerLocation.FrontPanel, ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel}
                   })
        {
            // Runs after the base constructor has finished, so the size manager receives a fully
            // built assigner.
            _assignerDictionarySizeManager = new AssignerDictionarySizeManager(this);
            // The message display is set through a static call, so each new assigner replaces the
            // default display for all assigner controls.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Without this subscription, assigner status events would not reach the status bar.
            AssignerStatusEvent += new EventHandler<MsgEventArgs>(OnAssignerStatus);
        }

        /// <summary>
        /// The OnAssignerStatus
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="MsgEventArgs"/></param>
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            // Forwards the event arguments unchanged and ignores the sender, so all assigner
            // status messages share one status bar.
            StatusBar.SendMessage(e);
        }
        /// <summary>
        /// The GetControlDictionarySize
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public int GetControlDictionarySize()
        {
            // The cast reaches the IAssignerInternals implementation; calling the unqualified name
            // here would bind to this method and recurse.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }
        /// <summary>
        /// The GetFunctionDictionarySize
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public int GetFunctionDictionarySize()
        {
            // Same route as the control size: the interface cast avoids binding back to this
            // method.
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
