/*
 * Configures how the audio server's client starts up. It supplies the named load sections and
 * binds the client to the local server location. After start-up it builds the server's assigner
 * functions and controls, starts the background checker, and ties the assigner's input timeout to
 * the client's command mode.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    internal class AudioServerClientInit : ClientInit
    {
        /// <summary>
        /// Each read builds a new list from the array, so a caller that changes the returned list
        /// does not alter what later reads return.
        /// </summary>
        public override List<string> LoadOrderList => new string[]
        {
            "LegacyBeforeLoad",
            "InteropDisables",
            "Misc",
            "DawControl",
            "PathProcessing",
            "Matrices",
            "MuteGroup",
            "Fader",
            "Meter",
            "Project Snapshot",
            "Changes Snapshot",
            "Cue#",
            "Cue List",
            "Event List",
            "IO Configuration",
            "Routes",
            "Solo",
            "PanningSetup",
            "LegacyLoadOnly"
        }.ToList();

        public AudioServerClientInit(ComponentType componentType)
            : base(componentType, ClientLocation.LocalServer)
        {
        }

        public override void DoLateInitTasks(Client client)
        {
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
            client.CommandModeChanged += AudioServerClientInit.OnCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Entering single-client mode turns the input timeout off. It is turned back on, after
            // a delay, only on a move from single-client to multi-client, and any other mode
            // change leaves it as it is.
            if (e.NewMode == CommandMode.SingleClient)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
            }
            else if (e.OldMode == CommandMode.SingleClient
                     && e.NewMode == CommandMode.MultiClient)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
            }
        }
    }
}
