/*
 * Sets up the client at the audio-server location. It supplies the fixed order of load stages and
 * runs the after-load work: it creates the audio-server assigner functions and controls,
 * subscribes to command-mode changes and starts the server's background checker. The mode handler
 * switches off the assigner's input timeout on entering CueRecord. It restores the timeout after a
 * delay only when the mode goes straight from CueRecord to AssignerOperate.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal class AudioServerClientInit : ClientInit
    {
        public AudioServerClientInit(ComponentType componentType)
            : base(componentType, ClientLocation.AudioServer)
        {
        }

        public override List<string> LoadOrderList
        {
            get
            {
                // A new list is built on every get, so a caller that edits the returned list does
                // not change what later callers receive.
                return new[]
                {
                    "LegacyBeforeLoad",
                    "InteropDisables",
                    "Misc",
                    "PathProcessing",
                    "Matrices",
                    "MuteGroup",
                    "Fader",
                    "Meter",
                    "Project Snapshot",
                    "Changes Snapshot",
                    "Cue#",
                    "Cue List",
                    "IO Configuration",
                    "Routes",
                    "Solo",
                    "PanningSetup",
                    "LegacyLoadOnly"
                }.ToList();
            }
        }

        public override void DoLateInitTasks(Client client)
        {
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
            // Subscribed here, after the assigner functions exist, so the handler's calls to the
            // assigner come after its setup.
            client.CommandModeChanged += OnCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Entering CueRecord from any mode disables the timeout. Leaving CueRecord for a mode
            // other than AssignerOperate does not match either branch, so the timeout stays
            // disabled.
            if (e.NewMode == CommandMode.CueRecord)
            {
                Assigner.TheAssigner.DisableInputtimout();
            }
            else if (e.OldMode == CommandMode.CueRecord &&
                     e.NewMode == CommandMode.AssignerOperate)
            {
                Assigner.TheAssigner.EnableInputTimoutAfterDelay();
            }
        }
    }
}
