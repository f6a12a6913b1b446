/*
 * Initializes the local audio server as a client, passing its component type with the
 * LocalAudioServer location to the base. It supplies the order in which load sections are
 * processed. After the base init tasks, it creates the server's assigner functions and controls
 * and hooks command-mode changes. This switches the assigner's input timeout off and back on. It
 * then starts the project's background checker.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    /// <summary>
    /// Client initialization for the audio server.
    /// </summary>
    class ProcessFactoryEditorSerializer : ClientInit
    {
        public ProcessFactoryEditorSerializer(ComponentType componentType) : base(componentType, ClientLocation.LocalAudioServer)
        {
        }

        /// <summary>
        /// A new list is built on every read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public override List<string> LoadOrderList => new[]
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
            "OSC Devices Settings",
            "LegacyLoadOnly",
        }.ToList();

        /// <summary>
        /// Tasks to perform after <see cref="ClientInit.DoInitTasks"/>.
        /// </summary>
        public override void DoLateInitTasks(Client client)
        {
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
            client.CommandModeChanged += OnClientOnCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        private static void OnClientOnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {

            // Entering ActionFromAssigner disables the timeout. Only a change from
            // ActionFromAssigner straight to Direct re-enables it, after a delay. Any other exit
            // leaves it disabled. Both casts throw if the assigner is not a ConnectedAssigner.
            if (e.NewMode == CommandMode.ActionFromAssigner)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
            }
            else if (e.OldMode == CommandMode.ActionFromAssigner && e.NewMode == CommandMode.Direct)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
            }

        }
    }
}
