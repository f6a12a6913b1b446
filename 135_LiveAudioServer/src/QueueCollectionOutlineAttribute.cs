/*
 * Client initialisation for a local client. It fixes the order in which project sections load.
 * Once the client is up, it creates the audio server assigner functions, hooks command mode
 * changes and starts the server's background checker. In Settings mode the networked assigner's
 * input timeout is disabled, and leaving Settings for Normal re-enables it after a delay.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal class QueueCollectionOutlineAttribute : PRIRORA.ProjectLib.ClientInit
    {
        public QueueCollectionOutlineAttribute(ComponentType localSticky)
            : base(localSticky, ClientLocation.Local)
        {
        }

        public override List<string> LoadOrderList
        {
            get
            {
                // A new list is built on every read, so a caller changing it does not affect later
                // reads. The legacy entries sit at both ends of the order.
                return
                    new string[]
                    {
                        "LegacyBeforeLoad", "InteropDisables", "Misc", "DawControl", "PathProcessing", "Matrices",
                        "MuteGroup", "Fader", "Meter", "Project Snapshot", "Changes Snapshot", "Cue#", "Cue List",
                        "Event List", "IO Configuration", "Routes", "Solo", "PanningSetup", "OSC Devices Settings",
                        "LegacyLoadOnly"
                    }.ToList();
            }
        }

        public override void DoLateInitTasks(Client client)
        {
            // The assigner functions are created before the mode handler is attached and before
            // the background checker starts.
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
            client.CommandModeChanged += ClientCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        #region Private methods
        private static void ClientCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // The global assigner is cast explicitly to ConnectedAssigner, which throws if it is
            // any other type.
            if (e.NewMode == CommandMode.Settings)
            {
                ((PRIRORA.AssignerNetworked.ConnectedAssigner) PRIRORA.AssignerLib.Assigner.TheAssigner).DisableInputTimout();
            }
            else
            {
                // Leaving Settings for any mode other than Normal leaves the timeout disabled.
                if (e.OldMode == CommandMode.Settings && e.NewMode == CommandMode.Normal)
                {
                    ((PRIRORA.AssignerNetworked.ConnectedAssigner) PRIRORA.AssignerLib.Assigner.TheAssigner).EnableInputTimoutAfterDelay();
                }
            }
        }
        #endregion
    }
}
