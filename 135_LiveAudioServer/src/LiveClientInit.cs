/*
 * Sets up an inline client of the given component type. It supplies the named load stages and the
 * late initialisation tasks. The late step creates the project's audio-server assigner functions,
 * hooks command-mode changes and starts the server's background change checker. The mode handler
 * suspends the assigner's input timeout while in edit mode, and re-enables it after a delay when
 * the mode goes from edit back to run.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal class LiveClientInit : ClientInit
    {
        public LiveClientInit(ComponentType componentType)
            : base(componentType, ClientLocation.Inline)
        { }

        public override List<string> LoadOrderList
        {
            get
            {
                // A new list is built on every read, so a caller that changes the result does not
                // affect later reads.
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
                        "LegacyLoadOnly",
                    }.ToList();
            }
        }

        public override void DoLateInitTasks(Client client)
        {
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctions();
            client.CommandModeChanged += OnCommandModeChanged;

            // Start the server's background change checker.

            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        // Suspend the assigner's input timeout while editing.

        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Entering edit always disables the timeout. Only the edit-to-run transition
            // re-enables it; any other change leaves it as it is.
            if (e.NewMode == CommandMode.Edit)
                Assigner.TheAssigner.DisableInputtimout();
            else
                if (e.OldMode == CommandMode.Edit &&
                    e.NewMode == CommandMode.Run)
                    Assigner.TheAssigner.EnableInputTimoutAfterDelay();
        }

    }
}
